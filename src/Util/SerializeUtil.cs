using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace HOPE5000.Util
{
   public static  class SerializeUtil
    {
        /// <summary>
        /// Formats into memory first, so nothing reaches fs if serialization fails. Returns false
        /// only for a null fs. fs is neither flushed nor closed here.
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
                IFormatter formatter = new BinaryFormatter();
                // The buffer is sized to the whole file, so fs is expected to be positioned at the
                // start.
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
    }
}
