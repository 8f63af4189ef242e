using System;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Clients.Interfaces
{
    /// <summary>
    /// Sends the calls of one client over its channel. Raises OnDeadlineErrorOverEvent when a call
    /// ran past its deadline, so the owner can build a new client.
    /// </summary>
    public interface IGrpcServiceExecuter
    {
        event EventHandler OnDeadlineErrorOverEvent;

        string Target { get; }

        Task<object> CallAsync(string serviceName, string operationName, object[] arguments, Type resultType);
    }
}
