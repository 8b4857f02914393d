/*
 * Thin wrappers over Newtonsoft.Json, plus byte-array round trips through BinaryFormatter, which
 * needs [Serializable] types.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ERPC.Helper
{
    public class JsonHelper
    {
        public static string Serialize(object obj)
        {
            // Null maps to a null string rather than the JSON text "null".
            if (obj == null) return null;
            return JsonConvert.SerializeObject(obj);
        }
        public static T Deserialize<T>(string json)
        {
            try
            {
                // Any parse error is swallowed and returns default(T), for example null or 0.
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                return default(T);
            }
        }

        public static object Deserialize(Type type, string json)
        {
            // Unlike the generic overload, this one lets parse errors throw.
            return JsonConvert.DeserializeObject(json, type);
        }

        public static byte[] ObjectSerialze(object obj)
        {
            // The stream is copied into an array of exactly its length after rewinding to position
            // 0.
            MemoryStream memStream = new MemoryStream();
            //声明一个二进制格式器类型
            BinaryFormatter binForm = new BinaryFormatter();
            //调用序列化的方法
            binForm.Serialize(memStream, obj);

            //声明一个二进制数组
            byte[] bytes = new byte[memStream.Length];
            //设置内存对象的起始位置
            memStream.Position = 0;
            //把内存对象读取到二进制数组中
            memStream.Read(bytes, 0, (int)memStream.Length);
            //释放内存对象
            memStream.Close();

            return bytes;
        }

        public static object ArrayDeserialize(byte[] array)
        {
            MemoryStream memory = new MemoryStream(array);
            //声明一个二进制格式器类型
            BinaryFormatter binForm = new BinaryFormatter();

            var p = binForm.Deserialize(memory);

            memory.Close();
            return p;
        }
    }
}
