using MelveVia.Grpc.Common.Models;
using System;
using System.Linq;
using System.Web;
using PoweredBy.Common;
using PoweredBy.Web.Models.MigrationReadiness;

namespace PoweredBy.Web.SignalR.MigrationReadiness
{
    /// <summary>
    /// Class to handle events from the migration readiness tests
    /// </summary>
    public class MigrationReadinessEventResult 
    {
        /// <summary>
        /// EventId and ConfigurationId let the browser match the result to its request and
        /// configuration.
        /// </summary>
        public string EventId { get; set; }
        public Guid ConfigurationId { get; set; }
        /// <summary>
        /// ScanState holds either the built state or a failed status with a message; Value is not
        /// set on failure.
        /// </summary>
        public ActionResult<MigrationReadinessScanState> ScanState { get; set; }
    }
}
