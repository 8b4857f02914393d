/*
 * Reads and writes integers big-endian, most significant byte first, over a wrapped stream, along
 * with raw bytes and UTF-8 strings. Reads that run past the end of the stream throw
 * EndOfStreamException, so a partial value is never returned. Each call moves the stream position
 * forward.
 */
using System.IO;
using System.Text;

namespace ERPC.ERPC.Helper
{
    /// <summary>
    /// 按大端序读写流
    /// </summary>
    public class ERPCByteBuffer
    {
        private readonly Stream _stream;

        public ERPCByteBuffer(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Needs a seekable stream, because Length and Position throw NotSupportedException on a
        /// stream that cannot seek.
        /// </summary>
        public long Remaining => _stream.Length - _stream.Position;

        public void Write(byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
        }

        public void Write(ushort value)
        {
            // For example, 0x1234 is written as 0x12 and then 0x34.
            Write(new[] { (byte)(value >> 8), (byte)value });
        }

        public void Write(uint value)
        {
            Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        public void WriteUTF8String(string value)
        {
            // No length is written here, so text meant for ReadString needs its UTF-8 byte count
            // written before it with Write(ushort).
            Write(Encoding.UTF8.GetBytes(value));
        }

        public byte ReadByte()
        {
            var value = _stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return (byte)value;
        }

        public ushort ReadUInt16()
        {
            var bytes = ReadBytes(2);
            return (ushort)(bytes[0] << 8 | bytes[1]);
        }

        public uint ReadUInt32()
        {
            var bytes = ReadBytes(4);
            // A first byte of 0x80 or more makes the int shift negative, but the cast to uint
            // keeps the bits. For example, FF 00 00 01 gives 0xFF000001.
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        public byte[] ReadBytes(uint count)
        {
            var bytes = new byte[count];
            var read = 0;
            while (read < count)
            {
                // Stream.Read may return fewer bytes than asked for, so reading repeats until
                // count bytes have arrived.
                var n = _stream.Read(bytes, read, (int)count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return bytes;
        }

        public string ReadString()
        {
            // The string carries a two-byte length prefix, so it holds at most 65535 UTF-8 bytes.
            return Encoding.UTF8.GetString(ReadBytes(ReadUInt16()));
        }
    }
}
