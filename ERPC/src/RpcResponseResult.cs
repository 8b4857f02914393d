namespace ERPC
{
    /// <summary>
    /// 返回结果项，与请求数据项同一格式
    /// </summary>
    public class RpcResponseResult : RpcRequestData
    {
    }
}
