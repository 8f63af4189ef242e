/*
 * Tracks live SignalR connections in two concurrent maps: connection id to session id, and session
 * id to UserInfo. Several connections of one browser session resolve to one shared UserInfo. The
 * UserInfo is read from a forms authentication ticket when a connection is added and dropped when
 * the session's last connection is removed. Lookups and predicate filters always go through the
 * session id.
 */
using NLog;
using Newtonsoft.Json;
using PoweredBy.Common.User;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web.Security;

namespace PoweredBy.Web.SignalR
{
    /// <summary>
    /// Holds the SignalR connections
    /// </summary>
    public class SignalRConnections : ISignalRConnections
    {
        /// <summary>
        /// Many-to-one: each connection id points to exactly one session id.
        /// </summary>
        private readonly ConcurrentDictionary<string, Guid> _sessionConnections;
        /// <summary>
        /// One entry per session. Updating it changes what every connection of that session
        /// resolves to.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, UserInfo> _userInfos;

        public SignalRConnections()
        {
            this._sessionConnections = new ConcurrentDictionary<string, Guid>();
            this._userInfos = new ConcurrentDictionary<Guid, UserInfo>();
        }

        private static readonly Logger Log = LogManager.GetLogger("SignalRConnections");

        /// <summary>
        /// Unauthenticated or non-forms principals are only logged and leave both maps untouched,
        /// so such a connection is never listed by Contains.
        /// </summary>
        public void AddUser(string connectionId, IPrincipal user)
        {
            Log.Trace("SignalR add user connection. ConnectionId: {0}, UserName: {1}", connectionId, user);
            var userInfo = this.GetUserInfoFormPrincipal(user);

            if (userInfo != null)
            {
                Log.Trace("Add SignalR connection: {0}", JsonConvert.SerializeObject(userInfo));
                var sessionId = userInfo.UserContext.SessionId;
                // Indexer assignment overwrites, so a second connection of the same session
                // replaces the session's UserInfo with the newest ticket's data.
                this._sessionConnections[connectionId] = sessionId;
                this._userInfos[sessionId] = userInfo;
            }
            else
            {
                Log.Trace("UserInfo is null");
            }
        }

        public void RemoveUser(string connectionId)
        {
            Log.Trace("SignalR remove user connection. ConnectionId: {0}", connectionId);

            // Removing a connection drops its session's UserInfo only when no other connection
            // of that session is still open.
            if (this._sessionConnections.TryRemove(connectionId, out var sessionId)
                && !this._sessionConnections.Values.Contains(sessionId))
            {
                UserInfo removedUserInfo;
                this._userInfos.TryRemove(sessionId, out removedUserInfo);
            }
        }

        /// <summary>
        /// Stores under the session id whether or not a connection of that session is currently
        /// registered.
        /// </summary>
        public void UpdateUserInfo(UserInfo userInfo)
        {
            var sessionId = userInfo.UserContext.SessionId;
            this._userInfos[sessionId] = userInfo;
        }

        public bool Contains(string connectionId)
        {
            return this._sessionConnections.ContainsKey(connectionId);
        }

        /// <summary>
        /// Only connections whose session has a non-null UserInfo that satisfies the predicate are
        /// returned. For example, two connections in a matching session plus one in a non-matching
        /// session give two ids.
        /// </summary>
        public List<string> FilterConnections(Predicate<UserInfo> predicate)
        {
            return this._sessionConnections.Where(e =>
            {
                UserInfo userInfo;
                var success = this._userInfos.TryGetValue(e.Value, out userInfo);
                return success && userInfo != null && predicate(userInfo);
            }).Select(e => e.Key).ToList();
        }

        /// <summary>
        /// Returns null when the connection is unknown or its session has no UserInfo entry.
        /// </summary>
        public UserInfo GetConnectedUser(string connectionId)
        {
            UserInfo userInfo = null;

            Guid sessionId;
            if (this._sessionConnections.TryGetValue(connectionId, out sessionId))
            {
                this._userInfos.TryGetValue(sessionId, out userInfo);
            }

            return userInfo;
        }

        /// <summary>
        /// user must be non-null, since Identity is read directly. Otherwise the ticket's UserData
        /// JSON is deserialized on every call.
        /// </summary>
        private UserInfo GetUserInfoFormPrincipal(IPrincipal user)
        {
            if (!user.Identity.IsAuthenticated)
            {
                Log.Trace("Principal identity is not authenticated");
                return null;
            }

            var identity = user.Identity as FormsIdentity;
            if (identity == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<UserInfo>(identity.Ticket.UserData);
        }
    }
}
