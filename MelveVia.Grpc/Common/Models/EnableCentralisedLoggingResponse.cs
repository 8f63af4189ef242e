using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Where the project's central (cloud) logs can be read.
    /// </summary>
    public class EnableCentralisedLoggingResponse
    {
        public string CloudLoggingUrl { get; set; }
    }
}
