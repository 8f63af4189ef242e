using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Server;

namespace MelveVia.Grpc.Clients
{
    /// <summary>
    /// A client for a service interface: each call of TContract goes as a gRPC call to the server
    /// that hosts the interface (GrpcServiceHost). The client interface TClient may add the
    /// GrpcServiceExecuter property; everything else must be a member of TContract.
    /// </summary>
    public class GrpcServiceProxy<TClient, TContract> : RealProxy
        where TClient : class
        where TContract : class
    {
        private readonly GrpcServiceExecuter _executer;
        private readonly System.Collections.Generic.IList<MethodInfo> _contractMethods;

        private GrpcServiceProxy(GrpcServiceExecuter executer) : base(typeof(TClient))
        {
            _executer = executer;
            _contractMethods = GrpcServiceHost.ServiceMethods(typeof(TContract));
        }

        public static TClient Create(GrpcServiceExecuter executer)
        {
            return (TClient)new GrpcServiceProxy<TClient, TContract>(executer).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            try
            {
                if (method.Name == "get_GrpcServiceExecuter")
                {
                    return new ReturnMessage(_executer, null, 0, call.LogicalCallContext, call);
                }

                if (method.DeclaringType == typeof(object))
                {
                    object local = method.Name == "GetType" ? typeof(TClient) : method.Invoke(this, call.Args);
                    return new ReturnMessage(local, null, 0, call.LogicalCallContext, call);
                }

                var contractMethod = _contractMethods.FirstOrDefault(m => m.Name == method.Name
                    && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(method.GetParameters().Select(p => p.ParameterType)))
                    ?? throw new NotSupportedException($"{method.Name} is no operation of {typeof(TContract).Name}");
                string operation = GrpcServiceHost.OperationName(contractMethod, _contractMethods);
                object result = Send(operation, call.Args, method.ReturnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex is AggregateException ae && ae.InnerException != null ? ae.InnerException : ex, call);
            }
        }

        private object Send(string operation, object[] arguments, Type returnType)
        {
            string service = typeof(TContract).FullName;
            if (returnType == typeof(Task))
            {
                return (Task)_executer.CallAsync(service, operation, arguments, null);
            }

            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var resultType = returnType.GetGenericArguments()[0];
                var pending = _executer.CallAsync(service, operation, arguments, resultType);
                return typeof(GrpcServiceProxy<TClient, TContract>)
                    .GetMethod(nameof(Cast), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(resultType)
                    .Invoke(null, new object[] { pending });
            }

            return _executer.Call(service, operation, arguments, returnType == typeof(void) ? null : returnType);
        }

        private static async Task<T> Cast<T>(Task<object> pending)
        {
            return (T)await pending.ConfigureAwait(false);
        }
    }
}
