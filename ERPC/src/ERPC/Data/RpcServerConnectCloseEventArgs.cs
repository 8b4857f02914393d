/*
 * Carries a single settable string Id as event data.
 */
using System;

namespace ERPC.ERPC.Data
{
    public class RpcServerConnectCloseEventArgs : EventArgs
    {
        public string Id { get;set; }
    }
}
