/*
 * One command item holds a command id, a type code (1 for text, 2 for raw bytes), an optional Fag
 * and the payload. RpcResponseResult derives from it, so requests and responses share this shape.
 */
using System.Text;

namespace ERPC
{
    public class RpcRequestData
    {
        public const ushort TextType = 1;
        public const ushort BytesType = 2;

        public ushort CommandId { get; set; }

        /// <summary>
        /// 数据类型：文本或字节
        /// </summary>
        public ushort Type { get; set; }
        public string Fag { get; set; }
        public byte[] Bytes { get; set; }

        public string GetText()
        {
            return Bytes == null ? null : Encoding.UTF8.GetString(Bytes);
        }

        internal static T Create<T>(ushort commandId, ushort type, byte[] bytes, string fag = null) where T : RpcRequestData, new()
        {
            // Null bytes become an empty array, so items built here never hold null Bytes.
            return new T { CommandId = commandId, Type = type, Fag = fag, Bytes = bytes ?? new byte[0] };
        }

        internal static byte[] TextBytes(string text)
        {
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }
    }
}
