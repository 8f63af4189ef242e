// Stand-in for Microsoft.AspNet.SignalR.Core: GlobalHost with its dependency resolver and
// connection manager, hub contexts, and dynamic client proxies. A call such as
// Clients.Clients(ids).somethingChanged(info) stores {H, M, A} for each named connection in the
// in-process MessageStore, from which the connection's long poll reads it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Microsoft.AspNet.SignalR
{
    public interface IDependencyResolver : IDisposable
    {
        object GetService(Type serviceType);

        IEnumerable<object> GetServices(Type serviceType);

        void Register(Type serviceType, Func<object> activator);

        void Register(Type serviceType, IEnumerable<Func<object>> activators);
    }

    public class DefaultDependencyResolver : IDependencyResolver
    {
        private readonly ConcurrentDictionary<Type, List<Func<object>>> _activators = new ConcurrentDictionary<Type, List<Func<object>>>();

        public virtual object GetService(Type serviceType)
            => _activators.TryGetValue(serviceType, out var list) && list.Count > 0 ? list[list.Count - 1]() : null;

        public virtual IEnumerable<object> GetServices(Type serviceType)
            => _activators.TryGetValue(serviceType, out var list) ? list.Select(a => a()).ToList() : new List<object>();

        public virtual void Register(Type serviceType, Func<object> activator)
            => _activators[serviceType] = new List<Func<object>> { activator };

        public virtual void Register(Type serviceType, IEnumerable<Func<object>> activators)
            => _activators[serviceType] = activators.ToList();

        public void Dispose()
        {
        }
    }

    public interface IHubConnectionContext<out T>
    {
        T All { get; }

        T AllExcept(params string[] excludeConnectionIds);

        T Client(string connectionId);

        T Clients(IList<string> connectionIds);

        T Group(string groupName, params string[] excludeConnectionIds);
    }

    public interface IGroupManager
    {
        System.Threading.Tasks.Task Add(string connectionId, string groupName);

        System.Threading.Tasks.Task Remove(string connectionId, string groupName);
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }

        IGroupManager Groups { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : IHub;

        IHubContext GetHubContext(string hubName);
    }

    public static class GlobalHost
    {
        private static IDependencyResolver _resolver = new DefaultDependencyResolver();

        public static IDependencyResolver DependencyResolver
        {
            get => _resolver;
            set => _resolver = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }

    internal sealed class ConnectionManager : IConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : IHub => GetHubContext(typeof(T).Name);

        public IHubContext GetHubContext(string hubName) => new HubContext(hubName);
    }

    internal sealed class HubContext : IHubContext, IGroupManager
    {
        private readonly string _hubName;

        public HubContext(string hubName)
        {
            _hubName = hubName;
            Clients = new HubConnectionContext(hubName, null);
        }

        public IHubConnectionContext<dynamic> Clients { get; }

        public IGroupManager Groups => this;

        public System.Threading.Tasks.Task Add(string connectionId, string groupName)
        {
            MessageStore.AddToGroup(_hubName + "." + groupName, connectionId);
            return System.Threading.Tasks.Task.FromResult(0);
        }

        public System.Threading.Tasks.Task Remove(string connectionId, string groupName)
        {
            MessageStore.RemoveFromGroup(_hubName + "." + groupName, connectionId);
            return System.Threading.Tasks.Task.FromResult(0);
        }
    }

    internal sealed class HubConnectionContext : IHubConnectionContext<object>
    {
        private readonly string _hubName;
        private readonly string _caller;

        public HubConnectionContext(string hubName, string caller)
        {
            _hubName = hubName;
            _caller = caller;
        }

        public object All => new ClientProxy(_hubName, () => MessageStore.Connections);

        public object AllExcept(params string[] excludeConnectionIds)
            => new ClientProxy(_hubName, () => MessageStore.Connections.Except(excludeConnectionIds ?? new string[0]));

        public object Client(string connectionId) => new ClientProxy(_hubName, () => new[] { connectionId });

        public object Clients(IList<string> connectionIds)
        {
            var ids = (connectionIds ?? new List<string>()).ToList();
            return new ClientProxy(_hubName, () => ids);
        }

        public object Group(string groupName, params string[] excludeConnectionIds)
            => new ClientProxy(_hubName, () => MessageStore.GroupMembers(_hubName + "." + groupName).Except(excludeConnectionIds ?? new string[0]));
    }

    /// <summary>A dynamic client proxy: each method called on it becomes a message to its connections.</summary>
    internal sealed class ClientProxy : DynamicObject
    {
        private readonly string _hubName;
        private readonly Func<IEnumerable<string>> _connections;

        public ClientProxy(string hubName, Func<IEnumerable<string>> connections)
        {
            _hubName = hubName;
            _connections = connections;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = MessageStore.Send(_connections(), _hubName, binder.Name, args);
            return true;
        }
    }
}
