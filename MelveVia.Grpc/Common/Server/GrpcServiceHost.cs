using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Grpc.Core;
using MelveVia.Grpc.Common.Utils;
using NLog;

namespace MelveVia.Grpc.Common.Server
{
    /// <summary>
    /// A gRPC server on 127.0.0.1 that hands every call of the bound interfaces to their
    /// implementation. One operation per interface method: "/{interface full name}/{method name}".
    /// </summary>
    public class GrpcServiceHost
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly List<ServerServiceDefinition> _definitions = new List<ServerServiceDefinition>();
        private readonly string _host;
        private readonly int _port;
        private global::Grpc.Core.Server _server;

        public GrpcServiceHost(int port, string host = null)
        {
            _port = port;
            _host = string.IsNullOrEmpty(host) ? GrpcAddress.LoopbackHost : host;
        }

        /// <summary>
        /// The port the server listens on (the one given, or the one the system chose for port 0).
        /// </summary>
        public int BoundPort { get; private set; }

        public bool IsRunning => _server != null;

        public GrpcServiceHost Bind<TInterface>(TInterface implementation) where TInterface : class
        {
            if (implementation == null) throw new ArgumentNullException(nameof(implementation));
            _definitions.Add(BuildDefinition(typeof(TInterface), implementation));
            return this;
        }

        public void Start()
        {
            if (_server != null) return;
            var server = new global::Grpc.Core.Server
            {
                Ports = { new ServerPort(_host, _port, ServerCredentials.Insecure) }
            };
            foreach (var definition in _definitions)
            {
                server.Services.Add(definition);
            }

            server.Start();
            BoundPort = server.Ports.First().BoundPort;
            _server = server;
            Logger.Info("gRPC server listening on {0}:{1}", _host, BoundPort);
        }

        public void Stop()
        {
            var server = _server;
            _server = null;
            if (server == null) return;
            try
            {
                server.ShutdownAsync().Wait(TimeSpan.FromSeconds(10));
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "gRPC server on port {0} did not shut down cleanly", BoundPort);
                server.KillAsync().Wait(TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// The name under which an operation of the interface is served; overloads get their
        /// parameter count appended.
        /// </summary>
        public static string OperationName(MethodInfo method, IEnumerable<MethodInfo> allMethods)
        {
            return allMethods.Count(m => m.Name == method.Name) > 1
                ? method.Name + "_" + method.GetParameters().Length
                : method.Name;
        }

        public static IList<MethodInfo> ServiceMethods(Type contract)
        {
            return new[] { contract }.Concat(contract.GetInterfaces())
                .SelectMany(t => t.GetMethods())
                .Where(m => !m.IsSpecialName || m.Name.StartsWith("get_", StringComparison.Ordinal))
                .ToList();
        }

        private static ServerServiceDefinition BuildDefinition(Type contract, object implementation)
        {
            var builder = ServerServiceDefinition.CreateBuilder();
            var methods = ServiceMethods(contract);
            foreach (var method in methods)
            {
                var target = method;
                var descriptor = GrpcJson.CreateMethod(contract.FullName, OperationName(method, methods));
                builder.AddMethod(descriptor, (request, context) => InvokeAsync(implementation, target, request));
            }

            return builder.Build();
        }

        private static async Task<string> InvokeAsync(object implementation, MethodInfo method, string request)
        {
            var parameterTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
            object[] arguments = GrpcJson.DeserializeArguments(request, parameterTypes);
            object result;
            try
            {
                result = method.Invoke(implementation, arguments);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                Logger.Error(ex.InnerException, "gRPC call {0}.{1} failed", method.DeclaringType?.Name, method.Name);
                throw new RpcException(new global::Grpc.Core.Status(StatusCode.Internal, ex.InnerException.Message));
            }

            if (result is Task task)
            {
                try
                {
                    await task.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "gRPC call {0}.{1} failed", method.DeclaringType?.Name, method.Name);
                    throw new RpcException(new global::Grpc.Core.Status(StatusCode.Internal, ex.Message));
                }

                var taskType = task.GetType();
                result = method.ReturnType.IsGenericType
                    ? taskType.GetProperty("Result")?.GetValue(task)
                    : null;
            }

            return GrpcJson.Serialize(result);
        }
    }
}
