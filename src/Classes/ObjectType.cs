/*
 * An attribute holding one System.Type, which its constructor stores and the settable type
 * property exposes.
 */
using System;

namespace Classes
{
    public class ObjectType : System.Attribute
    {
        private System.Type objectType;
        public System.Type type
        {
            get { return objectType; }
            set { objectType = value; }
        }

        public ObjectType(System.Type type)
        {
            this.type = type;
        }
    }
}
