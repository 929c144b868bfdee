/*
 * Reads and writes object properties addressed by dotted paths, and collects members marked with a
 * given attribute type across a nested object graph. The public setValue and getValue split a name
 * into a queue of segments and pass it to private recursive overloads. Those overloads use one
 * segment per level and descend into the matching property's current value. When setting, the
 * value for the last segment is converted to the property's type before it is assigned. getMembers
 * walks public members recursively and returns Member records that read the member's value later,
 * on demand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TempReportCore.Serializer;
using TempReportCore.Classes;

namespace TempReportCore.Engine
{
    public class Reflection
    {
        /// <summary>
        /// Each call matches the front segment against the public properties of parent and dequeues
        /// it. It then assigns when no segments remain, or recurses into that property's current
        /// value with the same shared queue. A null parent, including a null intermediate value,
        /// ends the walk silently without assigning anything.
        /// </summary>
        private static void setValue(object parent, Queue<string> path, object newValue)
        {
            if (parent == null)
            {
                return;
            }

            foreach (PropertyInfo info in parent.GetType().GetProperties())
            {
                // Если совпадает
                if (info.Name.Equals(path.Peek()))
                {
                    // The getter runs even for the last segment, before the queue count shows
                    // whether this property is the target.
                    object innerParent = info.GetValue(parent, null);

                    path.Dequeue();
                    if (path.Count == 0)
                    {
                        // Properties of type System.Drawing.Image are left untouched, and the call
                        // returns without assigning.
                        if (info.PropertyType.FullName.Equals("System.Drawing.Image"))
                            return; 

                        object objectItem = newValue;
                        
                        // Попросили сконвертировать в строку     
                        if (info.PropertyType.Equals(typeof(string)))
                        {
                            if (objectItem != null)
                            {
                                if (objectItem.GetType().IsEnum)
                                {
                                    objectItem = Serializer.Serializer.GetEnumDescription(objectItem as Enum);
                                }
                                else
                                    objectItem = objectItem.ToString();
                            }
                        }
                        else if (info.PropertyType.Equals(typeof(DateTime?)))
                        {
                            if (objectItem != null)
                            {
                                // An empty string clears the nullable date to null, and other
                                // strings go through DateTime.Parse, which throws on unparsable
                                // text; non-string values are unboxed as DateTime.
                                if (objectItem is string)
                                {
                                    if (((string)objectItem).Length == 0)
                                        objectItem = null;
                                    else
                                        objectItem = DateTime.Parse((string)objectItem);
                                }
                                else
                                    objectItem = (DateTime)objectItem;
                            }

                        }
                        else if (info.PropertyType.Equals(typeof(bool)))
                        {
                            if (objectItem != null)
                            {
                                if (objectItem is string)
                                {
                                    // Only the exact strings "True" and "False" map to booleans,
                                    // and an empty string maps to false; any other string, such as
                                    // "true", is passed on unchanged to SetValue.
                                    if (((string)objectItem).Length == 0)
                                        objectItem = false;
                                    else
                                        if (((string)objectItem).Equals("False"))
                                            objectItem = false;
                                        else
                                            if (((string)objectItem).Equals("True"))
                                                objectItem = true;

                                }
                            }
                        }
                        else if (info.PropertyType.Equals(typeof(Int32)))
                        {
                            if (objectItem != null)
                            {
                                if (objectItem is string)
                                {
                                    // Empty text becomes 0; otherwise Int32.Parse is used, so "42"
                                    // becomes 42 and non-numeric text throws.
                                    if (((string)objectItem).Length == 0)
                                        objectItem = 0;
                                    else
                                        objectItem = Int32.Parse((string)objectItem);
                                }
                            }
                        }
                        else if (info.PropertyType.Equals(typeof(GetNodeStatusAnswer)))
                        {
                            // The three serialized structure types are rebuilt from a string with
                            // SerializedStuct.fromString; the value must be a string or null,
                            // since the cast fails otherwise.
                            objectItem = SerializedStuct.fromString<GetNodeStatusAnswer>((string)objectItem);
                        }
                        else if (info.PropertyType.Equals(typeof(LogStatus)))
                        {
                            objectItem = SerializedStuct.fromString<LogStatus>((string)objectItem);
                        }
                        else if (info.PropertyType.Equals(typeof(AlarmTasks)))
                        {
                            objectItem = SerializedStuct.fromString<AlarmTasks>((string)objectItem);
                        }

                        // Property types not handled above receive newValue as it is.
                        info.SetValue(parent, objectItem, null);
                        return;
                    }

                    setValue(innerParent, path, newValue);
                    return;
                }
            }

            // This is reached only when no public property matches the front segment; the segment
            // is still in the queue, so the message can name it.
            throw new Exception("Unable to find property " + path.Peek() + " in class " + parent.GetType());
        }


        /// <summary>
        /// Устанавливает значения параметра для конкретного объекта.
        /// </summary>
        /// <param name="parent">Объект, указанный в виде корневого.</param>
        /// <param name="name">Полное имя требуемого параметра ( например: ExpRec.RecStartTime.Year ), которое может быть адре
        /// сованно к требуемому объекту.</param>
        public static void setValue(object parent, string name, object newValue)
        {
            // A null root makes the call a no-op; name is split without a check, so it must not be
            // null.
            if (parent == null)
            {
                return;
            }

            // For example, "ExpRec.RecStartTime.Year" yields the queue ExpRec, RecStartTime, Year,
            // which is consumed from left to right.
            Queue<string> path = new Queue<string>(name.Split('.'));
            setValue(parent, path, newValue);
        }

        /// <summary>
        /// Follows the same walk as the private setValue but returns the final property's value; a
        /// null anywhere along the path returns null instead of throwing.
        /// </summary>
        private static object getValue(object parent, Queue<string> path)
        {
            if (parent == null)
            {
                return null;
            }

            foreach (PropertyInfo info in parent.GetType().GetProperties())
            {
                // Если совпадает
                if (info.Name.Equals(path.Peek()))
                {
                    object innerParent = info.GetValue(parent, null);

                    path.Dequeue();
                    if (path.Count == 0)
                    {
                        return innerParent;
                    }

                    return getValue(innerParent, path);
                }
            }

            throw new Exception("Unable to find property " + path.Peek() + " in class " + parent.GetType());
        }

        /// <summary>
        /// Adds one Member for each attribute whose runtime type equals attributeType exactly,
        /// found on any public instance member, methods included, so subclasses of that attribute
        /// do not match. Results for a nested object are appended right after the member that holds
        /// it, in depth-first order.
        /// </summary>
        public static List<Member> getMembers(object instance, Type attributeType)
        {
            if (instance == null)
                return new List<Member>();

            Type t = instance.GetType();
            // DateTime values are not descended into, so their members are never inspected.
            if (t == typeof(DateTime))
                return new List<Member>();

            List<Member> result = new List<Member>();
            
            MemberInfo[] members = t.GetMembers(BindingFlags.Instance | BindingFlags.Public);

            foreach (MemberInfo info in members)
            {

                object[] attrs = info.GetCustomAttributes(true);

                foreach (object attribute in attrs)
                {
                    
                    if (attribute.GetType().Equals(attributeType))
                    {
                        Member m = new Member();
                        m.instance = instance;
                        m.member = info;
                        m.attribute = attribute;

                        result.Add(m);

                    }                   
                }

                // The primitive and string tests apply to info.DeclaringType, and methods and
                // constructors are never descended into.
                if ((!info.DeclaringType.IsPrimitive) &&
                    (!info.DeclaringType.Equals(typeof(string))) && 
                    (info.MemberType != MemberTypes.Method) && (info.MemberType != MemberTypes.Constructor) )
                {
                    object parent = null;

                    if (info.MemberType == MemberTypes.Property)
                    {
                        // A getter that throws, such as an indexer read without arguments, is
                        // ignored and leaves parent null, so nothing is descended.
                        try
                        {
                            PropertyInfo pi = (info as PropertyInfo);
                            if (pi != null) parent = pi.GetValue(instance, null);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else
                    {
                        // Events and nested types fall through both branches and are not
                        // descended.
                        if (info.MemberType == MemberTypes.Field)
                            parent = (info as FieldInfo).GetValue(instance);
                    }

                    if (parent != null)
                    {
                        List<Member> inner = getMembers(parent, attributeType);
                        result.AddRange(inner);
                    }
                }

            }

            return result;

        }

        /// <summary>
        /// Records where a matching attribute was found: the owning object, the member, and the
        /// attribute instance itself.
        /// </summary>
        public class Member
        {
            public object instance;
            public MemberInfo member;
            public object attribute;

            /// <summary>
            /// Reads the member's value from the stored instance at call time, so it reflects
            /// changes made after getMembers ran; members that are neither properties nor fields,
            /// such as methods, throw.
            /// </summary>
            public object getValue()
            {
                if (member.MemberType == MemberTypes.Property)
                {
                    return (member as PropertyInfo).GetValue(instance,null);
                }
                if (member.MemberType == MemberTypes.Field)
                {
                    return (member as FieldInfo).GetValue(instance);
                }

                throw new Exception("Unknown type");

            }

        }

        // Забирает параметр для конкретного объекта.
        public static object getValue(object parent, string name)
        {
            // A null root returns null before the name is split; otherwise the path is walked as
            // in setValue, and an unmatched segment throws.
            if (parent == null)
                return null;
            Queue<string> path = new Queue<string>(name.Split('.'));
            return getValue(parent, path);
        }
    }

    
}
