/*
 * Custom attribute that carries one Type, set by its constructor and readable afterwards.
 */
using System;

namespace ClassesUsb
{
    public class ObjectType:Attribute
    {
        public Type type { get; set; }
        public ObjectType(Type type)
        {
            this.type = type;
        }
    }
}
