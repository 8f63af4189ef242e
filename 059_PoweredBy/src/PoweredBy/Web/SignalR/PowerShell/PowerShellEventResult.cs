/*
 * Pairs a PowerShell output result with its event id and configuration id, for pushing to the
 * browser.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using System;

namespace PoweredBy.Web.SignalR.PowerShell
{
    public class PowerShellEventResult
    {
        public string EventId { get; set; }
        public Guid ConfigurationId { get; set; }
        public ActionResult<PowerShellReturnOutput> Output { get; set; }
    }
}
