/*
 * A handler, named by its ResourceId, that turns a request into a response.
 */
namespace ERPC
{
    public interface IRpcFunctionExecuteService
    {
        string ResourceId { get; }

        RpcResponse Execute(RpcRequest request);
    }
}
