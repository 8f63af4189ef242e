using System;
using System.Threading.Tasks;
using Grpc.Core;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Utils;
using NLog;

namespace MelveVia.Grpc.Clients
{
    /// <summary>
    /// One insecure channel to "host:port" and the unary JSON calls over it.
    /// </summary>
    public class GrpcServiceExecuter : IGrpcServiceExecuter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly Channel _channel;
        private readonly CallInvoker _invoker;
        private readonly TimeSpan _deadline;

        public GrpcServiceExecuter(string target, TimeSpan deadline)
        {
            Target = target ?? throw new ArgumentNullException(nameof(target));
            _deadline = deadline;
            _channel = new Channel(target, ChannelCredentials.Insecure);
            _invoker = new DefaultCallInvoker(_channel);
        }

        public event EventHandler OnDeadlineErrorOverEvent;

        public string Target { get; }

        public async Task<object> CallAsync(string serviceName, string operationName, object[] arguments, Type resultType)
        {
            var method = GrpcJson.CreateMethod(serviceName, operationName);
            var options = new CallOptions(deadline: DateTime.UtcNow.Add(_deadline));
            try
            {
                string response = await _invoker
                    .AsyncUnaryCall(method, null, options, GrpcJson.SerializeArguments(arguments))
                    .ResponseAsync.ConfigureAwait(false);
                return GrpcJson.Deserialize(response, resultType);
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.DeadlineExceeded)
            {
                Logger.Warn("gRPC call {0}/{1} to {2} passed its deadline", serviceName, operationName, Target);
                OnDeadlineErrorOverEvent?.Invoke(this, EventArgs.Empty);
                throw;
            }
        }

        public object Call(string serviceName, string operationName, object[] arguments, Type resultType)
        {
            return Task.Run(() => CallAsync(serviceName, operationName, arguments, resultType)).GetAwaiter().GetResult();
        }

        public Task ShutdownAsync()
        {
            return _channel.ShutdownAsync();
        }
    }
}
