using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Turns the project's central (cloud) logging on or off.
    /// </summary>
    public class EnableCentralisedLoggingRequest : BaseToolsRequest
    {
        public bool? Enabled { get; set; }
    }
}
