/*
 * Holds server settings: an Id copied to ERpcServer.Id and a fallback call timeout in
 * milliseconds.
 */
namespace ERPC
{
    public class RpcConfig
    {
        public string Id { get; set; }
        public int Timeout { get; set; } = 60000;
    }
}
