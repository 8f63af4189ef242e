using System;
using MelveVia.Grpc.Common.Interfaces;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Plain mutable holder with no validation: unset identifiers stay Guid.Empty and unset strings
    /// stay null.
    /// </summary>
    public class UserContext : IUserContext
    {
        private Guid userId;
        private Guid customerId;
        private string ipAddress;
        private string userAgent;
        private Guid sessionId;

        public UserContext() { }

        /// <summary>
        /// Gets or sets identifier of the initiator user
        /// </summary>
        public Guid UserId
        {
            get => userId;
            set => userId = value;
        }

        /// <summary>
        /// Identifier of customer of the initiator user
        /// </summary>
        public Guid CustomerId
        {
            get => customerId;
            set => customerId = value;
        }

        /// <summary>
        /// Gets or sets ip address of the agent that initiated command
        /// </summary>
        public string IpAddress
        {
            // Stored exactly as given; no format check, so IPv4, IPv6 or null all pass through.
            get => ipAddress;
            set => ipAddress = value;
        }

        /// <summary>
        /// Gets or sets user agent of the client that initiated command
        /// </summary>
        public string UserAgent
        {
            get => userAgent;
            set => userAgent = value;
        }

        /// <summary>
        /// Gets or sets identifier of the initiator user session
        /// </summary>
        public Guid SessionId
        {
            get => sessionId;
            set => sessionId = value;
        }
    }
}
