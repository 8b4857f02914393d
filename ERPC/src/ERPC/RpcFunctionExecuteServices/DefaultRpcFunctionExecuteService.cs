/*
 * Wraps a delegate as an IRpcFunctionExecuteService. Execute hands the request straight to the
 * stored function, and ResourceId is the key the server registers the service under.
 */
using ERPC;
using System;

namespace ERPC.ERPC.RpcFunctionExecuteServices
{
    public class DefaultRpcFunctionExecuteService : IRpcFunctionExecuteService
    {
        public DefaultRpcFunctionExecuteService(string resourceId, Func<RpcRequest, RpcResponse> func)
        {
            ResourceId = resourceId;

            Func = func;
        }

        private Func<RpcRequest, RpcResponse> Func { get; set; }

        public string ResourceId { get; set; }

        public RpcResponse Execute(RpcRequest request)
        {
            return Func(request);
        }
    }
}
