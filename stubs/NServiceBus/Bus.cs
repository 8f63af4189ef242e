// Stand-in for NServiceBus (version 5 API): the bus contract the callers use (Send, Reply, Publish,
// callbacks) and an in-process bus that hands messages to handlers registered in this process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NServiceBus
{
    /// <summary>What a reply brings back to the sender's callback.</summary>
    public class CompletionResult
    {
        public int ErrorCode { get; set; }
        public object[] Messages { get; set; }
        public object State { get; set; }
    }

    /// <summary>Lets the sender wait for the reply to a message it sent.</summary>
    public interface ICallback
    {
        Task<T> Register<T>(Func<CompletionResult, T> completion);
        Task<CompletionResult> Register();
    }

    /// <summary>The message being handled now.</summary>
    public interface IMessageContext
    {
        string Id { get; }
        string ReplyToAddress { get; }
        IDictionary<string, string> Headers { get; }
    }

    /// <summary>The bus: sends commands, publishes events and replies to the message being handled.</summary>
    public interface IBus
    {
        ICallback Send(object message);
        ICallback Send(string destination, object message);
        void Publish<T>(T message);
        void Reply(object message);
        IMessageContext CurrentMessageContext { get; }
    }

    /// <summary>The context of a message handled by <see cref="InProcessBus"/>.</summary>
    public class MessageContext : IMessageContext
    {
        public MessageContext(TransportMessage transportMessage)
        {
            TransportMessage = transportMessage;
            TimeSent = DateTime.UtcNow;
            string sent;
            if (transportMessage.Headers.TryGetValue(NServiceBus.Headers.TimeSent, out sent))
            {
                DateTime parsed;
                if (DateTime.TryParse(sent, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out parsed))
                    TimeSent = parsed;
            }
        }

        public TransportMessage TransportMessage { get; private set; }
        public string Id { get { return TransportMessage.Id; } }
        public string ReplyToAddress { get; set; }
        public DateTime TimeSent { get; private set; }
        public IDictionary<string, string> Headers { get { return TransportMessage.Headers; } }
    }

    /// <summary>Well-known header names.</summary>
    public static class Headers
    {
        public const string EnclosedMessageTypes = "NServiceBus.EnclosedMessageTypes";
        public const string TimeSent = "NServiceBus.TimeSent";
        public const string OriginatingEndpoint = "NServiceBus.OriginatingEndpoint";
    }

    /// <summary>
    /// A bus inside one process: handlers are registered per endpoint and message type; Send hands
    /// the message to the destination's handlers on the thread pool, Publish to every endpoint's
    /// handlers of that type, and Reply completes the sender's callback.
    /// </summary>
    public class InProcessBus : IBus
    {
        private static readonly ConcurrentDictionary<string, ConcurrentBag<KeyValuePair<Type, Action<IBus, object>>>> Endpoints =
            new ConcurrentDictionary<string, ConcurrentBag<KeyValuePair<Type, Action<IBus, object>>>>(StringComparer.OrdinalIgnoreCase);

        [ThreadStatic]
        private static Delivery _current;

        private readonly string _endpoint;

        public InProcessBus(string endpoint)
        {
            _endpoint = endpoint ?? string.Empty;
        }

        public string EndpointName { get { return _endpoint; } }

        /// <summary>Registers a handler of messages of type T (and types derived from it) on this endpoint.</summary>
        public void Subscribe<T>(IHandleMessages<T> handler)
        {
            Endpoints.GetOrAdd(_endpoint, _ => new ConcurrentBag<KeyValuePair<Type, Action<IBus, object>>>())
                .Add(new KeyValuePair<Type, Action<IBus, object>>(typeof(T), (bus, m) => handler.Handle((T)m)));
        }

        public IMessageContext CurrentMessageContext
        {
            get { return _current == null ? null : _current.Context; }
        }

        public ICallback Send(object message)
        {
            return Send(_endpoint, message);
        }

        public ICallback Send(string destination, object message)
        {
            if (message == null) throw new ArgumentNullException("message");
            var callback = new Callback();
            var handlers = HandlersOf(destination ?? _endpoint, message.GetType()).ToList();
            Dispatch(message, handlers, callback);
            return callback;
        }

        public void Publish<T>(T message)
        {
            if (message == null) throw new ArgumentNullException("message");
            var handlers = Endpoints.Keys.SelectMany(e => HandlersOf(e, message.GetType())).ToList();
            Dispatch(message, handlers, null);
        }

        public void Reply(object message)
        {
            var current = _current;
            if (current == null)
                throw new InvalidOperationException("Reply can only be called while a message is being handled.");
            if (current.Callback != null)
                current.Callback.Complete(new CompletionResult { Messages = new[] { message } });
        }

        private static IEnumerable<Action<IBus, object>> HandlersOf(string endpoint, Type messageType)
        {
            ConcurrentBag<KeyValuePair<Type, Action<IBus, object>>> bag;
            if (!Endpoints.TryGetValue(endpoint, out bag))
                return Enumerable.Empty<Action<IBus, object>>();
            return bag.Where(h => h.Key.IsAssignableFrom(messageType)).Select(h => h.Value);
        }

        private void Dispatch(object message, List<Action<IBus, object>> handlers, Callback callback)
        {
            var transport = new TransportMessage();
            transport.Headers[Headers.EnclosedMessageTypes] = message.GetType().FullName;
            transport.Headers[Headers.TimeSent] = DateTime.UtcNow.ToString("o");
            transport.Headers[Headers.OriginatingEndpoint] = _endpoint;
            if (handlers.Count == 0)
            {
                if (callback != null) callback.Fail(new InvalidOperationException("No handler for " + message.GetType().FullName));
                return;
            }
            Task.Run(() =>
            {
                var previous = _current;
                _current = new Delivery { Context = new MessageContext(transport) { ReplyToAddress = _endpoint }, Callback = callback };
                try
                {
                    foreach (var handler in handlers)
                        handler(this, message);
                    if (callback != null) callback.Complete(new CompletionResult { Messages = new object[0] });
                }
                catch (Exception ex)
                {
                    if (callback != null) callback.Fail(ex);
                }
                finally
                {
                    _current = previous;
                }
            });
        }

        private class Delivery
        {
            public MessageContext Context;
            public Callback Callback;
        }

        private class Callback : ICallback
        {
            private readonly TaskCompletionSource<CompletionResult> _tcs = new TaskCompletionSource<CompletionResult>();

            // The first completion wins: a reply made by the handler comes before the empty one
            // made when the handler returns.
            public void Complete(CompletionResult result) { _tcs.TrySetResult(result); }
            public void Fail(Exception ex) { _tcs.TrySetException(ex); }

            public Task<CompletionResult> Register() { return _tcs.Task; }

            public Task<T> Register<T>(Func<CompletionResult, T> completion)
            {
                return _tcs.Task.ContinueWith(t => completion(t.Result), TaskContinuationOptions.ExecuteSynchronously);
            }
        }
    }
}
