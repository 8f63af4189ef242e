using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using Newtonsoft.Json;

namespace PoweredBy.Common.User
{
    /// <summary>
    /// The signed-in portal user: login and display name, role, the request context the session
    /// was opened with, the project and configuration the user works in, and the browser events
    /// the user subscribed to. It travels as JSON in the authentication cookie.
    /// </summary>
    public class UserInfo
    {
        public UserInfo()
        {
            UserContext = new UserContext();
            ConfigurationInfo = new ConfigurationInfo();
        }

        [JsonConstructor]
        public UserInfo(string login, UserContext userContext)
        {
            Login = login;
            UserContext = userContext ?? new UserContext();
            ConfigurationInfo = new ConfigurationInfo();
        }

        public string Login { get; set; }

        public string UserName { get; set; }

        public UserRole Role { get; set; }

        public bool PasswordResetRequired { get; set; }

        public UserContext UserContext { get; set; }

        public ConfigurationInfo ConfigurationInfo { get; set; }

        /// <summary>
        /// Null until the user subscribes to a first event.
        /// </summary>
        public List<EventSignalR> Events { get; set; }

        [JsonIgnore]
        public Guid UserId => UserContext?.UserId ?? Guid.Empty;

        [JsonIgnore]
        public Guid CustomerId => UserContext?.CustomerId ?? Guid.Empty;

        /// <summary>
        /// Takes the caller's address and browser of the current request into UserContext (made
        /// when there is none), where the audit records read them.
        /// </summary>
        public void SetRequestContext(MelveVia.Grpc.Common.Interfaces.IAuditRequestContext context)
        {
            if (context == null)
            {
                return;
            }
            UserContext ??= new UserContext();
            UserContext.IpAddress = context.IpAddress;
            UserContext.UserAgent = context.UserAgent;
        }
    }
}
