/*
 * Implements interface T with a DispatchProxy. Every interface call becomes an RpcRequest sent
 * through the server that GetERpcServerFunc returns. Event add/remove calls are kept in local
 * subscriber lists. __Initialize must run right after DispatchProxy.Create, as UseApi does, before
 * any call on the proxy. For each event it registers a "-SDK-" handler, so events forwarded by
 * BindMethodHelper on the remote side reach the local subscribers. Calls map to the same prefix +
 * name + "-" + parameter count ids that BindMethodHelper registers.
 */
using ERPC.ERPC.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ERPC.Helper
{
    public class BasisRPCRealProxyV2<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// T's events by name, used to tell event add/remove calls apart from remote calls.
        /// </summary>
        protected readonly Dictionary<string, EventInfo> _eventFieldDic =
            new Dictionary<string, EventInfo>();

        /// <summary>
        /// Local subscribers per event name. Duplicates are kept and invoked once each.
        /// </summary>
        protected readonly Dictionary<string, List<Delegate>>
            eventObjectDic = new Dictionary<string, List<Delegate>>();

        public BasisRPCRealProxyV2()
        {

        }
        /// <summary>
        /// 服务提供类型
        /// </summary>
        public Type ServiceType { get; set; }

        /// <summary>
        /// 服务固定前缀
        /// </summary>
        public string ServicePrefix { get; private set; }

        protected Func<IERpcServer> GetERpcServerFunc { get; set; }

        internal void __Initialize(string servicePrefix, Func<IERpcServer> getERpcServerFunc)
        {
            ServicePrefix = servicePrefix;
            GetERpcServerFunc = getERpcServerFunc;
            ServiceType = typeof(T);
            var events = ServiceType.GetEvents();

            var server = getERpcServerFunc.Invoke();
            foreach (var eventInfo in events)
            {
                _eventFieldDic[eventInfo.Name] = eventInfo;
                // For EventHandler<Foo> this is Foo. Non-generic delegate types such as plain
                // EventHandler get no handler, so their subscribers are stored but never called.
                var eventArgsType = eventInfo.EventHandlerType.GetGenericArguments().FirstOrDefault();
                if (eventArgsType == null)
                    continue;

                server.AddExecuteService(servicePrefix + "-SDK-" + eventInfo.Name, (request) =>
                {

                    var json = request.Datas[0].GetText();
                    var eventArgs = JsonHelper.Deserialize(eventArgsType, json);
                    // The proxy itself is the sender. Returning null means no reply is sent.
                    DynamicInvoke(this, eventInfo, this, eventArgs);
                    return null;
                });
            }
        }

        private bool IsEvent(string methodName)
        {
            return _eventFieldDic.Keys.Contains(methodName);
        }
        public IERpcServer ERpcService => GetERpcServerFunc.Invoke();
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Only names matching one of T's events are intercepted. Other add_/remove_ names fall
            // through to a remote call.
            if (targetMethod.Name.StartsWith("add_"))
            {
                var eventName = targetMethod.Name.Replace("add_", "");
                if (IsEvent(eventName))
                {
                    if (!eventObjectDic.ContainsKey(eventName))
                    {
                        eventObjectDic[eventName] = new List<Delegate>();
                    }

                    eventObjectDic[eventName].Add(args[0] as Delegate);
                    return null;
                }
            }

            if (targetMethod.Name.StartsWith("remove_"))
            {
                var eventName = targetMethod.Name.Replace("remove_", "");
                if (IsEvent(eventName))
                {
                    if (eventObjectDic.ContainsKey(eventName))
                    {
                        // List.Remove drops only the first matching delegate.
                        eventObjectDic[eventName].Remove(args[0] as Delegate);
                    }
                    return null;
                }
            }

            // These two names are answered locally. Every other method goes to the remote side.
            switch (targetMethod.Name)
            {
                case "GetType":
                    return ServiceType;
                case "GetHashCode":
                    return GetHashCode();
            }

            return InvokeExecuteV2(targetMethod, args);
        }

        protected void DynamicInvoke(object target, EventInfo eventInfo, object sender, object obj)
        {
            var name = eventInfo.Name;
            if (!eventObjectDic.ContainsKey(name))
            {
                return;
            }
            // The snapshot lets a subscriber change the list while the loop runs.
            var delegates = eventObjectDic[name].ToArray();
            if (delegates == null || delegates.Length == 0)
            {
                return;
            }
            foreach (var item in delegates)
            {
                // A subscriber that throws stops the rest, and its exception arrives wrapped in
                // TargetInvocationException.
                item.DynamicInvoke(sender, obj);
            }
        }

        private object InvokeExecuteV2(MethodInfo targetMethod, object[] args)
        {
            // Example: prefix "Calc" and Add(1, 2) give "CalcAdd-2", with two text items "1" and
            // "2".
            var resourceId = ServicePrefix + targetMethod.Name + "-" +
                            targetMethod.GetParameters().Length;

            var request = new RpcRequest()
            {
                IsReturnResult = targetMethod.ReturnType != typeof(void),
                ResourceId = resourceId,
                Version = 1
            };

            for (int i = 0; i < args.Length; i++)
            {
                var item = args[i];
                // Every item uses command id 0, and the order of the arguments is kept because the
                // server binds them by position.
                if (item is byte[] bytes)
                {
                    request.AddDataByFile(0, bytes);
                }
                else
                {
                    request.AddDataByText(0, StringConvertValueHelper.To(item));
                }
            }


            // The attribute's Timeout overrides the call timeout. Without it, Request falls back
            // to the config value.
            var timeoutAttribute = targetMethod.GetCustomAttribute<ERpcActionAttribute>();
            if (timeoutAttribute != null)
            {
                request.Timeout = timeoutAttribute.Timeout;
            }

            var result = ERpcService.Request(request);
            // Void methods return null without looking at the response.
            if (!request.IsReturnResult)
            {
                return null;
            }

            if (result == null)
            {
                return null;
            }
            // Failures and empty replies throw. A non-void call always needs the first result
            // item.
            if (!result.IsSuccess)
            {
                throw new Exception("调用：" + resourceId + " 失败，" + result.Message);
            }

            if (result.Results == null || result.Results.Count <= 0)
            {
                throw new Exception("调用：" + resourceId + " 失败，" + result.Message + " 没有任何返回值，但是必须要有返回值");
            }

            if (targetMethod.ReturnType == typeof(byte[]))
            {
                return result.Results[0].Bytes;
            }
            else
            {
                var str = result.Results[0].GetText();
                return JsonHelper.Deserialize(targetMethod.ReturnType, str);
            }
        }
    }
}
