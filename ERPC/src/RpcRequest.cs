/*
 * A request addressed to a ResourceId that carries a list of command items. Each Add method
 * appends one item and returns the request, so calls can be chained.
 */
using System;
using System.Collections.Generic;

namespace ERPC
{
    public class RpcRequest
    {
        public string RequestId { get; set; }
        public string ResourceId { get; set; }
        public bool IsReturnResult { get; set; }
        public ushort Version { get; set; }
        public List<RpcRequestData> Datas { get; set; } = new List<RpcRequestData>();
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }

        /// <summary>
        /// 超时（毫秒），0 使用 RpcConfig.Timeout
        /// </summary>
        public int Timeout { get; set; }

        public RpcRequest AddDataByText(ushort commandId, string text)
        {
            // Create turns null text into an empty byte array, so GetText on this item gives an
            // empty string, not null.
            Datas.Add(RpcRequestData.Create<RpcRequestData>(commandId, RpcRequestData.TextType, RpcRequestData.TextBytes(text)));
            return this;
        }

        public RpcRequest AddDataByFile(ushort commandId, byte[] bytes)
        {
            Datas.Add(RpcRequestData.Create<RpcRequestData>(commandId, RpcRequestData.BytesType, bytes));
            return this;
        }
    }
}
