/*
 * The outcome of a request: a success flag, ids, version, message and interval, plus result items
 * in the same format as request items.
 */
using System.Collections.Generic;

namespace ERPC
{
    public class RpcResponse
    {
        public bool IsSuccess { get; set; }
        public string RequestId { get; set; }
        public string ResourceId { get; set; }
        public ushort Version { get; set; }
        public List<RpcResponseResult> Results { get; set; } = new List<RpcResponseResult>();
        public string Message { get; set; }
        public double Interval { get; set; }

        public RpcResponse AddDataByText(ushort commandId, string text, string fag)
        {
            // Only text results take a Fag; AddDataByBytes leaves it null. Null text is stored as
            // an empty array.
            Results.Add(RpcRequestData.Create<RpcResponseResult>(commandId, RpcRequestData.TextType, RpcRequestData.TextBytes(text), fag));
            return this;
        }

        public RpcResponse AddDataByBytes(ushort commandId, byte[] bytes)
        {
            Results.Add(RpcRequestData.Create<RpcResponseResult>(commandId, RpcRequestData.BytesType, bytes));
            return this;
        }
    }
}
