/*
 * Exposes an object to remote callers through an IERpcServer. Each public method of T becomes an
 * execute service under the resource id prefix + method name + "-" + parameter count. Each such
 * service decodes the request items into arguments, invokes the method on the instance and packs
 * the result into an RpcResponse. When the instance raises an event, a fire-off request is sent
 * under prefix + "-SDK-" + event name. BasisRPCRealProxyV2 registers handlers under those same ids
 * on the calling side.
 */
using System.Reflection;
using ERPC.Helper;

namespace ERPC.ERPC.Helper
{
    internal class BindMethodHelper
    {

        /// <summary>
        /// Type.GetMethods returns every public method, including property accessors and event
        /// add_/remove_ methods, so each of these is registered as a service too.
        /// </summary>
        public static void InitBindMethod<T>(string prefix, IERpcServer rpcServer, object instance)
        {
            var t = typeof(T);
            var methodInfos = t.GetMethods();
            for (int i = 0; i < methodInfos.Length; i++)
            {
                HandleMethodInfo(prefix, rpcServer, methodInfos[i], instance);
            }

            var events = t.GetEvents();
            if (events.Length != 0)
            {
                var eventTriggerObject = new EventTriggerObject();
                eventTriggerObject.EventExecuteAction = (eventInfo, sender, e) =>
                {
                    //发送
                    rpcServer.Request(new RpcRequest()
                    {
                        ResourceId = prefix + "-SDK-" + eventInfo.Name
                    }.AddDataByText(0, JsonHelper.Serialize(e)));
                };
                // Subscribes to the events of the instance's runtime type, which can be more than
                // the events T declares.
                eventTriggerObject.Register(instance);
            }
        }
        private static void HandleMethodInfo(string prefix, IERpcServer rpcServer, MethodInfo methodInfo, object instance)
        {
            // Example: prefix "Calc" and Add(int a, int b) give "CalcAdd-2". Methods with the same
            // name and parameter count map to the same id, and the last registration for an id
            // wins.
            var funcResourceId = prefix + methodInfo.Name + "-" +
                                 methodInfo.GetParameters().Length;
            rpcServer.AddExecuteService(funcResourceId, (request) =>
            {
                try
                {
                    var parameters = methodInfo.GetParameters();
                    var args = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // Arguments are matched to request items by position. A request with fewer
                        // items than parameters throws here, and the catch turns that into a
                        // failure response.
                        if (parameters[i].ParameterType == typeof(byte[]))
                        {
                            args[i] = request.Datas[i].Bytes;
                        }
                        else
                        {
                            args[i] = StringConvertValueHelper.To(parameters[i].ParameterType, request.Datas[i].GetText());
                        }

                    }
                    var value = methodInfo.Invoke(instance, args);

                    // A null return makes SendResult send nothing, so callers of void methods get
                    // no reply.
                    if (methodInfo.ReturnType == typeof(void))
                    {
                        return null;
                    }

                    var response = new RpcResponse();
                    response.IsSuccess = true;
                    if (methodInfo.ReturnType == typeof(byte[]))
                    {
                        response.AddDataByBytes(0, value as byte[]);
                    }
                    else
                    {
                        response.AddDataByText(0, JsonHelper.Serialize(value), "");
                    }

                    return response;
                }
                catch (System.Exception e)
                {
                    // Reflection wraps the method's own exception in a TargetInvocationException,
                    // so the text sent back includes that wrapper.
                    return new RpcResponse()
                    {
                        IsSuccess = false
                    }.AddDataByText(0, e.ToString(), "");
                }
            });
        }
    }
}
