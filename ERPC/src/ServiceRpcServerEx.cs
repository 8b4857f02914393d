/*
 * Extension methods that bind local objects and interfaces to an IERpcServer. AddProvideApi
 * publishes an object's methods and events through BindMethodHelper. UseApi builds or reuses a
 * cached proxy whose calls travel back through the same server. Both default the prefix to T's
 * type name, so ids match when both sides share the interface.
 */
using ERPC.Helper;
using ERPC.ERPC.Helper;
using ERPC.ERPC.RpcFunctionExecuteServices;
using System;
using System.Reflection;

namespace ERPC
{
    public static class ServiceRpcServerEx
    {

        /// <summary>
        /// 服务提供
        /// </summary>
        /// <param name="rpcServer"></param>
        /// <param name="resourceId">资源唯一性，必须唯一识别，重复会影响正常服务运行</param>
        /// <param name="func"></param>
        /// <returns></returns>
        public static IRpcFunctionExecuteService AddExecuteService(this IERpcServer rpcServer, string resourceId, Func<RpcRequest, RpcResponse> func)
        {
            var functionExecuteService =
                new DefaultRpcFunctionExecuteService(resourceId, func);
            rpcServer.AddExecuteService(functionExecuteService);
            return functionExecuteService;
        }

        /// <summary>
        /// Sends one JSON item at command id 1 with Version 10 and expects a reply. Failures and
        /// empty replies throw. A reply that is not valid JSON for T returns default(T) instead.
        /// </summary>
        public static T Request<T>(this IERpcServer rpcServer, string resourceId, object datas)
        {
            var rpcRequest = new RpcRequest()
            {
                IsReturnResult = true,
                ResourceId = resourceId,
                Version = 10
            };

            rpcRequest.AddDataByText(1, JsonHelper.Serialize(datas));

            var rpcResponse = rpcServer.Request(rpcRequest);

            if (rpcResponse == null)
            {
                throw new Exception("未返回任何数据");
            }

            if (!rpcResponse.IsSuccess)
            {
                throw new Exception("接口返回错误数据" + rpcResponse.Message);
            }

            if (rpcResponse.Results == null || rpcResponse.Results.Count <= 0)
            {
                throw new Exception("接口返回错误数据" + rpcResponse.Message + " 未返回任何数据");
            }

            return JsonHelper.Deserialize<T>(rpcResponse.Results[0].GetText());
        }

        public static void AddProvideApi<T>(this IERpcServer rpcServer, string prefixId, object obj)
        {
            BindMethodHelper.InitBindMethod<T>(prefixId, rpcServer, obj);
        }
        public static void AddProvideApi<T>(this IERpcServer rpcServer, object obj)
        {
            // The default prefix is the type name, for example "ICalc", which gives ids such as
            // "ICalcAdd-2". The caller must then use UseApi with the same prefix.
            BindMethodHelper.InitBindMethod<T>(typeof(T).Name, rpcServer, obj);
        }

        public static T UseApi<T>(this IERpcServer rpcServer, string prefixId = null) where T : class
        {
            if (string.IsNullOrWhiteSpace(prefixId))
            {
                prefixId = typeof(T).Name;
            }

            // Each prefix caches one proxy per server, so repeated calls return the same instance.
            var key = "serviceApi_" + prefixId;

            if (rpcServer.ContextDic.ContainsKey(key))
            {
                return rpcServer.ContextDic[key] as T;
            }

            // DispatchProxy.Create requires T to be an interface.
            var interfaceInstance = DispatchProxy.Create<T, BasisRPCRealProxyV2<T>>();

            if (interfaceInstance is BasisRPCRealProxyV2<T> basisRPCRealProxyV2)
            {
                // Registers the event-forwarding handlers on this server and binds the proxy to
                // it.
                basisRPCRealProxyV2.__Initialize(prefixId, () => rpcServer);
            }

            rpcServer.ContextDic[key] = interfaceInstance;
            return interfaceInstance;
        }

    }
}
