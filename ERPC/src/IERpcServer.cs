/*
 * Server contract: answer a request with a response, register execute services, and share a
 * context dictionary.
 */
using System.Collections.Generic;

namespace ERPC
{
    public interface IERpcServer
    {
        RpcResponse Request(RpcRequest request);

        IRpcFunctionExecuteService AddExecuteService(IRpcFunctionExecuteService service);

        Dictionary<string, object> ContextDic { get; set; }
    }
}
