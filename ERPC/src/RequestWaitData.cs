/*
 * The state of one pending request: its timing, a wait flag, and either the response or an error
 * text.
 */
using System;

namespace ERPC
{
    public class RequestWaitData
    {
        public RpcRequest Request { get; set; }
        /// <summary>
        /// Null while Request is unset.
        /// </summary>
        public string RequestId => Request?.RequestId;
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public bool IsWait { get; set; }
        public RpcResponse Result { get; set; }
        public string Error { get; set; }
    }
}
