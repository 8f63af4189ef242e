using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using PoweredBy.Domain.MigrationReadiness;

namespace PoweredBy.Web.Models.MigrationReadiness
{
    /// <summary>
    /// Readiness scan state for one configuration, sent to the browser by the readiness events
    /// handler.
    /// </summary>
    public class MigrationReadinessScanState
    {
        /// <summary>
        /// PoweredBy Configuration Id
        /// </summary>
        public Guid ConfigurationId { get; set; }

        ///<summary>
        /// Current target domain
        ///</summary>
        public string Domain { get; set; }

        /// <summary>
        /// Last time the scan run
        /// </summary>
        public DateTime? LastRunDate { get; set; }

        /// <summary>
        /// List of Migration Readiness Tests
        /// </summary>
        public List<DetailTestModel> Tests { get; set; } = new List<DetailTestModel>();

        /// <summary>
        /// Tell if the current config has results
        /// </summary>
        public bool HasResults { get; set; }

        /// <summary>
        /// Overall scan status, kept apart from the per-test statuses in Tests.
        /// </summary>
        public MigrationReadinessStatus Status { get; set; }

        /// <summary>
        /// Directory to the results
        /// </summary>
        public string ResultsPath { get; set; }

        /// <summary>
        /// Whether the configuration's source and destination pair can be scanned at all.
        /// </summary>
        public bool IsScanSupported { get; set; }
    }
}
