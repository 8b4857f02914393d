/*
 * Implements both ends of a request/response protocol over an IRpcConnection. OnMessage parses
 * each incoming frame. Request frames are dispatched on the thread pool to registered services,
 * and their results are framed back by SendResult. Response frames complete the blocking Request
 * calls. Request puts an entry into _requestWaits and a pooled wait handle into _eventWaitHandles,
 * both keyed by RequestId, before it sends. The receive path stores the outcome and signals the
 * handle, and Request then removes both entries. A connection close fails every pending entry and
 * wakes its waiter.
 */
using ERPC.ERPC.Helper;
using Microsoft.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace ERPC
{
    public class ERpcServer : IERpcServer, IDisposable
    {
        private readonly IRpcConnection _connection;

        private readonly RpcConfig _config;
        public string Id { get; set; }


        /// <summary>
        /// Resource id to service. HandleRequestMessage looks requests up here, and
        /// AddExecuteService/RemoveExecuteService edit it.
        /// </summary>
        private ConcurrentDictionary<string, IRpcFunctionExecuteService>
            _functionExecuteServices = new ConcurrentDictionary<string, IRpcFunctionExecuteService>();

        /// <summary>
        /// Pending calls keyed by RequestId. An entry exists only while Request is waiting for it.
        /// </summary>
        private ConcurrentDictionary<string, RequestWaitData> _requestWaits =
            new ConcurrentDictionary<string, RequestWaitData>();

        /// <summary>
        /// Wake-up handle per pending RequestId, signalled by HandleResponseMessage or
        /// OnServiceClose.
        /// </summary>
        private ConcurrentDictionary<string, EventWaitHandle> _eventWaitHandles =
            new ConcurrentDictionary<string, EventWaitHandle>();

        /// <summary>
        /// Recycled ManualResetEvents. A manual-reset event stays signalled once set, so Request
        /// resets each one after taking it from the pool.
        /// </summary>
        private ObjectPool<EventWaitHandle> objectPoolEventWaitHandles =
            new ObjectPool<EventWaitHandle>(() => new ManualResetEvent(false));

        public ERpcServer(IRpcConnection connection, RpcConfig config)
        {
            _connection = connection;
            _config = config;
            // Every incoming frame, open and close flows through these callbacks, so they are set
            // once here.
            _connection.OnMessage = OnMessage;


            _connection.OnOpen = OnServiceOpen;
            _connection.OnClose = OnServiceClose;

            Id = config.Id;


            // UseApi caches its proxies here under "serviceApi_" + prefix.
            ContextDic = new Dictionary<string, object>();
        }

        private void OnLog(Exception ex)
        {
            _connection.OnLog?.Invoke(ex.ToString());
        }

        private void OnLog(string err)
        {
            _connection.OnLog?.Invoke(err);
        }

        private void OnServiceOpen()
        {
            IsConnect = true;
            OnOpen?.Invoke();
        }

        /// <summary>
        /// Pending callers wake with Error set, so Request reports IsSuccess false with that text.
        /// If the OnClose handler throws, the exception is logged and no waiter is woken.
        /// </summary>
        private void OnServiceClose()
        {
            try
            {
                IsConnect = false;
                OnClose?.Invoke();



                foreach (var item in _requestWaits)
                {
                    // Entries are keyed by their own RequestId, so this re-reads the same entry.
                    var waitData = _requestWaits[item.Value.RequestId];
                    waitData.Result = null;
                    waitData.IsWait = false;
                    waitData.Error = "服务关闭";
                    if (_eventWaitHandles.ContainsKey(item.Value.RequestId))
                    {
                        _eventWaitHandles[item.Value.RequestId]?.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                OnLog(ex);
            }
        }


        public DateTime HeartbeatDateTime { get; set; }

        /// <summary>
        /// Command 2 stores the whole response. Command 3 stores the first item's text as Error and
        /// leaves Result null. Any other command byte is ignored, as are ids that Request has
        /// already removed after a timeout. IsWait is cleared before Set, so the woken thread sees
        /// the final state.
        /// </summary>
        private void HandleResponseMessage(byte command, RpcResponse response)
        {
            try
            {
                //返回消息
                if (command == 2)
                {
                    if (_requestWaits.TryGetValue(response.RequestId, out var rai))
                    {
                        rai.Result = response;
                        rai.IsWait = false;

                        if (_eventWaitHandles.TryGetValue(response.RequestId, out var waitHandle))
                        {
                            waitHandle?.Set();
                        }
                    }

                    return;
                }

                //错误消息
                if (command == 3)
                {
                    if (_requestWaits.TryGetValue(response.RequestId, out var rai))
                    {

                        rai.IsWait = false;
                        rai.Error = response.Results.FirstOrDefault()?.GetText();

                        if (_eventWaitHandles.TryGetValue(response.RequestId, out var waitHandle))
                        {
                            waitHandle?.Set();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                OnLog(e);
                // The exception is logged and then rethrown to OnMessage's caller, the connection.
                throw;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. For an unknown resource id, an error text at command id 3
        /// is sent only when the caller wants a reply. A failing service also produces an error
        /// reply, which SendResult drops for fire-off requests, and the exception is logged with
        /// the resource id.
        /// </summary>
        private void HandleRequestMessage(RpcRequest rpcRequest)
        {
            try
            {
                if (_functionExecuteServices.ContainsKey(rpcRequest.ResourceId))
                {
                    var data = _functionExecuteServices[rpcRequest.ResourceId].Execute(rpcRequest);
                    SendResult(rpcRequest, data);
                }
                else
                {
                    if (rpcRequest.IsReturnResult)
                    {
                        SendResult(rpcRequest, new RpcResponse()
                        {
                            IsSuccess = false
                        }.AddDataByText(3, "未找到对应服务" + rpcRequest.ResourceId, ""));
                    }
                }
            }
            catch (Exception e)
            {
                SendResult(rpcRequest, new RpcResponse()
                {
                    IsSuccess = false
                }.AddDataByText(3, e.ToString(), ""));

                OnLog(e.ToString() + "|" + rpcRequest.ResourceId);

            }
        }

        /// <summary>
        /// Nothing is sent for fire-off requests or for a null result. Copying both ids lets the
        /// caller match the reply to its pending entry.
        /// </summary>
        private void SendResult(RpcRequest rpcRequest, RpcResponse rpcResponse)
        {
            if (!rpcRequest.IsReturnResult)
            {
                return;
            }

            if (rpcResponse == null)
            {
                return;
            }

            rpcResponse.RequestId = rpcRequest.RequestId;
            rpcResponse.ResourceId = rpcRequest.ResourceId;

            using (MemoryStream stream = MemoryStreamManager.Instance.GetStream())
            {
                var packStream = new ERPCByteBuffer(stream);
                //类型
                if (rpcResponse.IsSuccess)
                {
                    // The success flag chooses command byte 2 or 3, which HandleResponseMessage on
                    // the other side reads as result or error.
                    packStream.Write(new byte[] { 2 });
                }
                else
                {
                    packStream.Write(new byte[] { 3 });
                }

                //id
                packStream.Write((ushort)Encoding.UTF8.GetByteCount(rpcResponse.RequestId));
                packStream.WriteUTF8String(rpcResponse.RequestId);

                //资源id
                packStream.Write((ushort)Encoding.UTF8.GetByteCount(rpcResponse.ResourceId));
                packStream.WriteUTF8String(rpcResponse.ResourceId);

                //是否返回结果
                packStream.Write((ushort)0);

                packStream.Write(rpcResponse.Version);

                if (rpcResponse.Results != null && rpcResponse.Results.Count > 0)
                {
                    foreach (var data in rpcResponse.Results)
                    {
                        packStream.Write(data.CommandId);
                        packStream.Write(data.Type);
                        if (data.Fag == null)
                        {
                            // A null Fag is written as an empty string, so its length field is 0.
                            data.Fag = "";
                        }
                        packStream.Write((uint)Encoding.UTF8.GetByteCount(data.Fag));
                        if (data.Fag.Length > 0)
                        {
                            packStream.WriteUTF8String(data.Fag);
                        }

                        // Each item's Bytes must be non-null, because its length is always
                        // written.
                        packStream.Write((uint)data.Bytes.Length);
                        packStream.Write(data.Bytes);
                    }
                }
                _connection.Send(stream.ToArray());
            }
        }

        /// <summary>
        /// Frame layout: command byte (1 = request, 2 = result, 3 = error), ushort-length UTF-8
        /// RequestId, ushort-length UTF-8 ResourceId, a ushort reply flag, Version, then items up
        /// to the end of the frame.
        /// </summary>
        private void OnMessage(ReceiveBytes receiveBytes)
        {

            if (receiveBytes == null)
            {
                return;
            }

            if (receiveBytes.Bytes == null || receiveBytes.Bytes.Length == 0)
            {
                return;
            }



            // Any frame of exactly 2 bytes only updates HeartbeatDateTime, whatever its content.
            if (receiveBytes.Count == 2)
            {
                //是心跳包
                HeartbeatDateTime = DateTime.Now;
                return;
            }

            // The pooled stream wraps just the received slice from Offset for Count bytes. The
            // GUID is only the stream's tag.
            using (MemoryStream stream = MemoryStreamManager.Instance.GetStream(Guid.NewGuid().ToString(), receiveBytes.Bytes, receiveBytes.Offset, receiveBytes.Count))
            {
                var buffer = new ERPCByteBuffer(stream);

                var command = buffer.ReadByte();
                // Any command other than 1 is parsed as a response. HandleResponseMessage then
                // acts only on 2 and 3.
                if (command == 1)
                {
                    //请求访问

                    RpcRequest rpcRequest = new RpcRequest();
                    rpcRequest.RequestId = buffer.ReadString();
                    rpcRequest.ResourceId = buffer.ReadString();
                    // A flag of 0 means a reply is wanted, which matches SendPackRequest writing 0
                    // when IsReturnResult is true.
                    rpcRequest.IsReturnResult = buffer.ReadUInt16() == 0;
                    rpcRequest.Version = buffer.ReadUInt16();

                    rpcRequest.Datas = new List<RpcRequestData>();
                    // There is no item count, so items are read until the buffer is exhausted and
                    // the frame must end exactly after its last item. Fag stays null when its
                    // length is 0.
                    while (true)
                    {

                        if (buffer.Remaining <= 0)
                        {
                            break;
                        }

                        RpcRequestData rpcRequestData = new RpcRequestData();
                        rpcRequestData.CommandId = buffer.ReadUInt16();
                        rpcRequestData.Type = buffer.ReadUInt16();
                        var fagLen = buffer.ReadUInt32();
                        if (fagLen > 0)
                        {
                            rpcRequestData.Fag = Encoding.UTF8.GetString(buffer.ReadBytes(fagLen));
                        }


                        var dataLen = buffer.ReadUInt32();
                        rpcRequestData.Bytes = buffer.ReadBytes(dataLen);

                        rpcRequest.Datas.Add(rpcRequestData);
                    }



                    // Services run on the thread pool, so the receive callback returns without
                    // waiting for them.
                    ThreadPool.QueueUserWorkItem((o) =>
                    {

                        HandleRequestMessage(o as RpcRequest);
                    }, rpcRequest);
                }
                else
                {
                    RpcResponse rpcResponse = new RpcResponse();
                    rpcResponse.RequestId = buffer.ReadString();
                    rpcResponse.ResourceId = buffer.ReadString();
                    buffer.ReadUInt16();//是否返回
                    rpcResponse.Version = buffer.ReadUInt16();
                    rpcResponse.Results = new List<RpcResponseResult>();
                    while (true)
                    {
                        if (buffer.Remaining <= 0)
                        {
                            break;
                        }

                        RpcResponseResult rpcResponseResult = new RpcResponseResult();
                        rpcResponseResult.CommandId = buffer.ReadUInt16();
                        rpcResponseResult.Type = buffer.ReadUInt16();

                        var fagLen = buffer.ReadUInt32();
                        if (fagLen > 0)
                        {
                            rpcResponseResult.Fag = Encoding.UTF8.GetString(buffer.ReadBytes(fagLen));
                        }

                        var dataLen = buffer.ReadUInt32();
                        rpcResponseResult.Bytes = buffer.ReadBytes(dataLen);

                        rpcResponse.Results.Add(rpcResponseResult);
                    }

                    HandleResponseMessage(command, rpcResponse);
                }
            }

        }

        /// <summary>
        /// A blank RequestId gets a fresh GUID in "N" form, which is 32 hex digits. A fire-off
        /// request returns success as soon as it is sent. Otherwise the call blocks until a reply,
        /// a close or the timeout.
        /// </summary>
        public RpcResponse Request(RpcRequest request)
        {
            RpcResponse rpcResponse;
            try
            {
                if (string.IsNullOrWhiteSpace(request.RequestId))
                {
                    request.RequestId = Guid.NewGuid().ToString("N");
                }
                request.StartDateTime = DateTime.Now;

                if (!request.IsReturnResult)
                {
                    //不在接收返回值
                    SendPackRequest(request);

                    rpcResponse = new RpcResponse()
                    {
                        IsSuccess = true,
                        RequestId = request.RequestId,
                        ResourceId = request.ResourceId
                    };
                }
                else
                {
                    var requestWaitData = new RequestWaitData();
                    requestWaitData.Request = request;
                    requestWaitData.StartDateTime = request.StartDateTime;
                    requestWaitData.IsWait = true;
                    // Both entries are registered before sending, so even an immediate reply finds
                    // its entry and its handle.
                    _requestWaits[request.RequestId] = requestWaitData;



                    var waitHandle = objectPoolEventWaitHandles.Allocate();
                    waitHandle.Reset();
                    _eventWaitHandles[request.RequestId] = waitHandle;

                    SendPackRequest(request);

                    // A positive request Timeout wins. Otherwise the config Timeout applies if it
                    // is positive, for example the default of 60000 ms waits up to 60 s. Otherwise
                    // the request's own value is used: 0 returns at once, and -1 waits without
                    // limit.
                    if (request.Timeout > 0)
                    {
                        waitHandle.WaitOne(request.Timeout);
                    }
                    else
                    {
                        waitHandle.WaitOne(_config.Timeout > 0 ? _config.Timeout : request.Timeout);
                    }

                    // Cleanup runs whether or not a reply arrived, so a late reply finds no entry
                    // and is ignored.
                    _eventWaitHandles.TryRemove(request.RequestId, out _);
                    objectPoolEventWaitHandles.Free(waitHandle);
                    _requestWaits.TryRemove(request.RequestId, out _);



                    requestWaitData.EndDateTime = DateTime.Now;
                    request.EndDateTime = requestWaitData.EndDateTime;

                    // IsWait is still true only when neither a reply nor a close arrived before
                    // the wait ended.
                    if (requestWaitData.IsWait)
                    {
                        rpcResponse = new RpcResponse
                        {
                            IsSuccess = false,
                            Message = "超时",
                            RequestId = request.RequestId,
                            ResourceId = request.ResourceId
                        };
                    }
                    else
                    {
                        // Command 2 leaves Error null, so IsSuccess is true. After a close,
                        // Results is null. Interval is the elapsed time in seconds.
                        rpcResponse = new RpcResponse
                        {
                            IsSuccess = string.IsNullOrWhiteSpace(requestWaitData.Error),
                            Message = requestWaitData.Error,
                            RequestId = request.RequestId,
                            ResourceId = request.ResourceId,
                            Results = requestWaitData.Result?.Results,
                            Interval = (request.EndDateTime - request.StartDateTime).TotalSeconds
                        };
                    }

                }
            }
            catch (Exception e)
            {
                OnLog(e);
                rpcResponse = new RpcResponse()
                {
                    IsSuccess = false,
                    Message = e.ToString(),
                    RequestId = request.RequestId,
                    ResourceId = request.ResourceId
                };
            }

            return rpcResponse;
        }
        private void SendPackRequest(RpcRequest request)
        {
            using (MemoryStream stream = MemoryStreamManager.Instance.GetStream())
            {
                var packStream = new ERPCByteBuffer(stream);
                //type
                packStream.Write(new byte[] { 1 });
                //requestId
                packStream.Write((ushort)Encoding.UTF8.GetByteCount(request.RequestId));
                packStream.WriteUTF8String(request.RequestId);


                //resourceId
                packStream.Write((ushort)Encoding.UTF8.GetByteCount(request.ResourceId));

                packStream.WriteUTF8String(request.ResourceId);

                // Writes 0 when a reply is wanted and 1 otherwise, the inverse of the reading rule
                // in OnMessage.
                packStream.Write((ushort)(request.IsReturnResult ? 0 : 1));
                packStream.Write(request.Version);

                if (request.Datas != null && request.Datas.Count > 0)
                {
                    foreach (var data in request.Datas)
                    {
                        packStream.Write(data.CommandId);
                        packStream.Write(data.Type);
                        if (data.Fag == null)
                        {
                            data.Fag = "";
                        }
                        packStream.Write((uint)Encoding.UTF8.GetByteCount(data.Fag));
                        if (data.Fag.Length > 0)
                        {
                            packStream.WriteUTF8String(data.Fag);
                        }

                        packStream.Write((uint)data.Bytes.Length);
                        packStream.Write(data.Bytes);
                    }
                }
                _connection.Send(stream.ToArray());
            }

        }

        public IRpcFunctionExecuteService AddExecuteService(IRpcFunctionExecuteService service)
        {
            // Removing first makes the last registration for a resource id replace any earlier
            // one.
            _functionExecuteServices.TryRemove(service.ResourceId, out _);
            _functionExecuteServices.TryAdd(service.ResourceId, service);
            return service;
        }

        public void RemoveExecuteService(string resourceId)
        {
            _functionExecuteServices.TryRemove(resourceId, out _);
        }

        /// <summary>
        /// After this, Request calls fail on the null pool reference. The exception is caught there
        /// and returned as a failure response.
        /// </summary>
        public void Dispose()
        {
            _eventWaitHandles.Clear();
            _functionExecuteServices.Clear();
            _requestWaits.Clear();

            objectPoolEventWaitHandles = null;

        }

        public Action OnOpen { get; set; }

        public Action OnClose { get; set; }
        public bool IsConnect { get; set; }
        public Dictionary<string, object> ContextDic { get; set; }
    }
}
