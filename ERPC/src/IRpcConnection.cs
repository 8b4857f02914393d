/*
 * The callbacks for received bytes, open, close and log text are set from outside, and Send pushes
 * bytes out.
 */
using System;

namespace ERPC
{
    /// <summary>
    /// 传输连接，由调用方实现并交给 ERpcServer
    /// </summary>
    public interface IRpcConnection
    {
        Action<ReceiveBytes> OnMessage { get; set; }

        Action OnOpen { get; set; }

        Action OnClose { get; set; }

        Action<string> OnLog { get; set; }

        void Send(byte[] bytes);
    }
}
