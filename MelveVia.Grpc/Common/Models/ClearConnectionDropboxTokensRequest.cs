using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Clears the Dropbox tokens cached for one connection.
    /// </summary>
    public class ClearConnectionDropboxTokensRequest : BaseToolsRequest
    {
        public int ConnectionId { get; set; }
    }
}
