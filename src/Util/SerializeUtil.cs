/*
 * Writes an object to a file stream as BinaryFormatter bytes and reads it back, rethrowing any
 * failure as an Exception whose message carries the cause. Serializing buffers the whole object
 * graph in a MemoryStream, then writes those bytes at the stream's current position. Deserializing
 * reads the file into a buffer sized to the stream's length and hands it to a formatter whose
 * binder resolves only type names collected from T. That binder is built anew on each call by
 * walking T's element types, generic arguments and serializable instance fields through its base
 * classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace HOPE5000.Util
{
   public static  class SerializeUtil
    {
        /// <summary>
        /// A null fs returns false without writing, but any formatter or write failure is rethrown
        /// as an Exception rather than returned as false.
        /// </summary>
        public static bool Serialize<T>(T obj,FileStream fs) {
            try
            {
                if (fs==null)
                {
                    return false;
                }
                IFormatter formatter = new BinaryFormatter();
                MemoryStream memory = new MemoryStream();
                formatter.Serialize(memory, obj);
                // Rewinds so the Read below copies the serialized bytes from the start; left at
                // the end, Read would copy nothing.
                memory.Position = 0;
                byte[] _data = new byte[memory.Length];
                memory.Read(_data, 0, _data.Length);
                memory.Flush();
                memory.Close();
                fs.Write(_data, 0, _data.Length);
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception( "序列化失败,原因:" + ex.Message);
            }
        }

        public static T Desrialize<T>(FileStream fs)
        {
            T obj;
            try
            {
                // Only T and the types its serialized fields declare are built, so a file that
                // names any other type is refused.
                IFormatter formatter = new BinaryFormatter { Binder = new FieldTypesBinder(typeof(T)) };
                byte[] _data = new byte[fs.Length];
                fs.Read(_data, 0,(int) fs.Length);
                MemoryStream memory = new MemoryStream(_data);
                obj = (T)formatter.Deserialize(memory);
                memory.Flush();
                memory.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("反序列化失败,原因:" + ex.Message);
            }
            return obj;
        }

        private sealed class FieldTypesBinder : SerializationBinder
        {
            private readonly Dictionary<string, Type> allowed = new Dictionary<string, Type>();

            public FieldTypesBinder(Type root)
            {
                Add(root);
            }

            /// <summary>
            /// The type is recorded before recursing, so a self-referencing type, such as a node
            /// with a field of its own type, is visited once. Generic parameters have no FullName
            /// and are skipped.
            /// </summary>
            private void Add(Type type)
            {
                if (type == null || type.FullName == null || allowed.ContainsKey(type.FullName))
                {
                    return;
                }
                allowed[type.FullName] = type;
                if (type.HasElementType)
                {
                    Add(type.GetElementType());
                }
                foreach (Type arg in type.GetGenericArguments())
                {
                    Add(arg);
                }
                // Base classes are walked because DeclaredOnly returns each level's fields alone,
                // and BinaryFormatter also writes inherited private fields.
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsNotSerialized)
                        {
                            Add(field.FieldType);
                        }
                    }
                }
            }

            /// <summary>
            /// Matches on the type name alone and ignores assemblyName. For example, a stream
            /// naming System.String binds only if T or a reachable field has type string.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type;
                if (allowed.TryGetValue(typeName, out type))
                {
                    return type;
                }
                throw new SerializationException("不允许的类型:" + typeName);
            }
        }
    }
}
