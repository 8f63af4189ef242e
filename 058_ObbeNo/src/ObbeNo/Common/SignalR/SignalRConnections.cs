using System.Collections.Concurrent;
using System.Security.Claims;
using System.Security.Principal;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.User;

namespace PoweredBy.Common.SignalR
{
    /// <summary>
    /// The browser connections of MainHub and the signed-in user behind each. The user is read
    /// from the principal: a claim named UserInfo holding the user's JSON, or the user data of a
    /// forms ticket. Connections of anonymous principals are not tracked.
    /// </summary>
    public class SignalRConnections : ISignalRConnections
    {
        public const string UserInfoClaimType = nameof(UserInfo);

        private static readonly Logger Log = LogManager.GetLogger(nameof(SignalRConnections));

        private readonly ConcurrentDictionary<string, UserInfo> _connections = new ConcurrentDictionary<string, UserInfo>();

        public void AddUser(string connectionId, IPrincipal user)
        {
            var userInfo = GetUserInfo(user);
            if (userInfo == null)
            {
                Log.Trace("SignalR connection {0} has no signed-in user", connectionId);
                return;
            }

            _connections[connectionId] = userInfo;
        }

        public void RemoveUser(string connectionId)
        {
            _connections.TryRemove(connectionId, out _);
        }

        public List<string> FilterConnections(Predicate<UserInfo> predicate)
        {
            return _connections.Where(e => e.Value != null && predicate(e.Value)).Select(e => e.Key).ToList();
        }

        public List<string> GetConnections()
        {
            return _connections.Keys.ToList();
        }

        public bool Contains(string connectionId)
        {
            return _connections.ContainsKey(connectionId);
        }

        private static UserInfo GetUserInfo(IPrincipal user)
        {
            if (user?.Identity == null || !user.Identity.IsAuthenticated)
            {
                return null;
            }

            string json = null;
            if (user is ClaimsPrincipal claimsPrincipal)
            {
                json = claimsPrincipal.FindFirst(UserInfoClaimType)?.Value;
            }

            if (json == null && user.Identity is System.Web.Security.FormsIdentity formsIdentity)
            {
                json = formsIdentity.Ticket?.UserData;
            }

            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<UserInfo>(json);
        }
    }
}
