using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// The delegated Office 365 sign-in of a connection has ended.
    /// </summary>
    public class OfficeDelegatedOAuth2CompletedEvent
    {
        public Guid UserId { get; set; }
        public int ConnectionId { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
