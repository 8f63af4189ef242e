/*
 * Declares a registry of connections keyed by connection id, each with a UserInfo, that callers
 * add, remove, update and filter into id lists.
 */
using PoweredBy.Common.User;
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace PoweredBy.Web.SignalR
{
    public interface ISignalRConnections
    {
        void AddUser(string connectionId, IPrincipal user);
        void RemoveUser(string connectionId);
        void UpdateUserInfo(UserInfo userInfo);

        List<string> FilterConnections(Predicate<UserInfo> predicate);
        bool Contains(string connectionId);
    }
}
