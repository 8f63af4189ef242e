// Stand-in for Microsoft.AspNet.SignalR.Core: the in-process message store. Each open connection
// has a queue of serialized hub messages; a connection that is not open receives nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.AspNet.SignalR
{
    public static class MessageStore
    {
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<string>> Queues = new ConcurrentDictionary<string, ConcurrentQueue<string>>();
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, bool>> Groups = new ConcurrentDictionary<string, ConcurrentDictionary<string, bool>>();

        public static IEnumerable<string> Connections => Queues.Keys.ToList();

        public static void Open(string connectionId) => Queues.TryAdd(connectionId, new ConcurrentQueue<string>());

        public static bool IsOpen(string connectionId) => Queues.ContainsKey(connectionId);

        public static void Close(string connectionId)
        {
            Queues.TryRemove(connectionId, out _);
            foreach (var group in Groups.Values) group.TryRemove(connectionId, out _);
        }

        internal static void AddToGroup(string group, string connectionId)
            => Groups.GetOrAdd(group, _ => new ConcurrentDictionary<string, bool>())[connectionId] = true;

        internal static void RemoveFromGroup(string group, string connectionId)
        {
            if (Groups.TryGetValue(group, out var members)) members.TryRemove(connectionId, out _);
        }

        internal static IEnumerable<string> GroupMembers(string group)
            => Groups.TryGetValue(group, out var members) ? members.Keys.ToList() : new List<string>();

        /// <summary>Queues {H: hub, M: method, A: args} for each open connection among connectionIds.</summary>
        public static Task Send(IEnumerable<string> connectionIds, string hubName, string method, object[] args)
        {
            var serializer = GlobalHost.DependencyResolver.GetService(typeof(JsonSerializer)) as JsonSerializer ?? JsonSerializer.CreateDefault();
            var writer = new System.IO.StringWriter();
            serializer.Serialize(writer, new { H = hubName, M = method, A = args ?? new object[0] });
            var message = writer.ToString();
            foreach (var id in connectionIds.Distinct())
            {
                if (id != null && Queues.TryGetValue(id, out var queue)) queue.Enqueue(message);
            }
            return Task.FromResult(0);
        }

        /// <summary>Takes every message queued for the connection (none if it is not open).</summary>
        public static IList<string> Drain(string connectionId)
        {
            var result = new List<string>();
            if (Queues.TryGetValue(connectionId, out var queue))
            {
                while (queue.TryDequeue(out var message)) result.Add(message);
            }
            return result;
        }
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    /// <summary>An open connection of the in-process store: its id and the messages queued for it.</summary>
    public class Connection
    {
        public Connection(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }

        public bool IsOpen => MessageStore.IsOpen(ConnectionId);

        public System.Collections.Generic.IList<string> TakeMessages() => MessageStore.Drain(ConnectionId);
    }
}
