// Stand-in for Microsoft.AspNet.SignalR.Core: the hub base class and the caller context that the
// connection endpoint (SignalRHandler) fills before calling OnConnected/OnReconnected/OnDisconnected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR
{
    public interface INameValueCollection : IEnumerable<KeyValuePair<string, string>>
    {
        string this[string key] { get; }

        string Get(string key);
    }

    internal sealed class NameValueCollectionWrapper : INameValueCollection
    {
        private readonly System.Collections.Specialized.NameValueCollection _values;

        public NameValueCollectionWrapper(System.Collections.Specialized.NameValueCollection values)
        {
            _values = values ?? new System.Collections.Specialized.NameValueCollection();
        }

        public string this[string key] => _values[key];

        public string Get(string key) => _values.Get(key);

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            => _values.AllKeys.Where(k => k != null).Select(k => new KeyValuePair<string, string>(k, _values[k])).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId, IPrincipal user, INameValueCollection headers, INameValueCollection queryString)
        {
            ConnectionId = connectionId;
            User = user;
            Headers = headers;
            QueryString = queryString;
        }

        public string ConnectionId { get; }

        public IPrincipal User { get; }

        public INameValueCollection Headers { get; }

        public INameValueCollection QueryString { get; }
    }

    public interface IHub : IDisposable
    {
        HubCallerContext Context { get; set; }

        IHubConnectionContext<dynamic> Clients { get; set; }

        Task OnConnected();

        Task OnReconnected();

        Task OnDisconnected(bool stopCalled);
    }

    public abstract class Hub : IHub
    {
        public HubCallerContext Context { get; set; }

        public IHubConnectionContext<dynamic> Clients { get; set; }

        public virtual Task OnConnected() => Task.FromResult(0);

        public virtual Task OnReconnected() => Task.FromResult(0);

        public virtual Task OnDisconnected(bool stopCalled) => Task.FromResult(0);

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
