/*
 * Describes a registry of connection ids: each is added with an IPrincipal and removed by id, and
 * ids can be listed, checked, or filtered by a UserInfo predicate.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using PoweredBy.Common.User;

namespace PoweredBy.Common.SignalR
{
    public interface ISignalRConnections
    {
        void AddUser(string connectionId, IPrincipal user);
        void RemoveUser(string connectionId);
        List<string> FilterConnections(Predicate<UserInfo> predicate);
        List<string> GetConnections();
        bool Contains(string connectionId);
    }
}
