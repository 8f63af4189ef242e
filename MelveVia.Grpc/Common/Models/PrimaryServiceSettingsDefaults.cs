using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The settings of the primary service that the portal shows as defaults.
    /// </summary>
    public class PrimaryServiceSettingsDefaults
    {
        public uint MaxMigrationProcessesPerService { get; set; }
        public bool ValidateSslCerts { get; set; }
        public bool AllocateMigrationItemsBusyFirst { get; set; }
        public bool AutoUpgradeOutdatedSecondaryServices { get; set; }
        public uint MaxConcurrentBatches { get; set; }
        public string RedisLocation { get; set; }
        public bool RunSecondaryService { get; set; }
    }
}
