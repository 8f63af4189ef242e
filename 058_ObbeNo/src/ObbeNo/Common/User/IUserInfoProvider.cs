/*
 * Exposes the current user, whether it is authenticated, and configuration and project Guids, plus
 * a setter for that user.
 */
using System;
using MelveVia.Grpc.Common.Interfaces;

namespace PoweredBy.Common.User
{
    public interface IUserInfoProvider: IUserContextSetter
    {
        bool IsAuthenticated { get; }

        UserInfo CurrentUser { get;}

        Guid ConfigurationId { get; }

        Guid ProjectId { get; }

        void SetCurrentUser(UserInfo user);
    }
}
