/*
 * A slice of a received buffer: the message is the Count bytes that start at Offset.
 */
namespace ERPC
{
    public class ReceiveBytes
    {
        public byte[] Bytes { get; set; }
        public int Offset { get; set; }
        public int Count { get; set; }
    }
}
