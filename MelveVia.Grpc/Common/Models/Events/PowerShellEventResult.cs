using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// The end of a PowerShell function, as the browsers get it.
    /// </summary>
    public class PowerShellEventResult
    {
        public string EventId { get; set; }
        public Guid ConfigurationId { get; set; }
        public ActionResult<PowerShellReturnOutput> Output { get; set; }
        public string CertificatePath { get; set; }
        public string ClientId { get; set; }
    }
}
