using System;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using PoweredBy.Common.User;

namespace PoweredBy.Common
{
    /// <summary>
    /// Holds the current user of a process that has no web session (scanner, services): nobody is
    /// authenticated until a user or a user context is set. A process that runs one migration (the
    /// desktop's multi-server run) labels its context with the migration's application name.
    /// </summary>
    public class UserInfoProvider : IUserInfoProvider
    {
        private UserInfo _currentUser;

        public bool IsAuthenticated => _currentUser != null;

        public UserInfo CurrentUser => _currentUser;

        public Guid ConfigurationId => _currentUser?.ConfigurationInfo?.ConfigurationId ?? Guid.Empty;

        public Guid ProjectId => _currentUser?.ConfigurationInfo?.ProjectId ?? Guid.Empty;

        public void SetCurrentUser(UserInfo user)
        {
            _currentUser = user;
        }

        public static void SetUserContext(string applicationName)
        {
            NLogContext.Set(Guid.Empty, applicationName);
        }

        public void SetUserContext(Guid userId, Guid customerId, Guid configurationId, string ipAddress)
        {
            var user = new UserInfo(null, new UserContext { UserId = userId, CustomerId = customerId, IpAddress = ipAddress });
            user.ConfigurationInfo.ConfigurationId = configurationId;
            _currentUser = user;
        }
    }
}
