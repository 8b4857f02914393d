/*
 * An in-process transport pair: Send on one end calls the other end's OnMessage synchronously, on
 * the sender's thread, with the whole array starting at offset 0.
 */
using ERPC;
using System;

namespace Example
{
    /// <summary>
    /// 调用方的传输：同一进程内的一对连接，一端 Send 的字节交给另一端的 OnMessage
    /// </summary>
    public class LocalRpcConnection : IRpcConnection
    {
        public Action<ReceiveBytes> OnMessage { get; set; }
        public Action OnOpen { get; set; }
        public Action OnClose { get; set; }
        public Action<string> OnLog { get; set; }

        public LocalRpcConnection Other { get; private set; }

        /// <summary>
        /// Other is set only here, and each end points at the other.
        /// </summary>
        public static LocalRpcConnection[] CreatePair()
        {
            var a = new LocalRpcConnection();
            var b = new LocalRpcConnection { Other = a };
            a.Other = b;
            return new[] { a, b };
        }

        public void Send(byte[] bytes)
        {
            // Bytes sent before the other end sets OnMessage are dropped.
            Other.OnMessage?.Invoke(new ReceiveBytes { Bytes = bytes, Offset = 0, Count = bytes.Length });
        }

        /// <summary>
        /// One call opens both ends, so calling Open on each end fires every OnOpen twice.
        /// </summary>
        public void Open()
        {
            OnOpen?.Invoke();
            Other.OnOpen?.Invoke();
        }

        public void Close()
        {
            OnClose?.Invoke();
            Other.OnClose?.Invoke();
        }
    }
}
