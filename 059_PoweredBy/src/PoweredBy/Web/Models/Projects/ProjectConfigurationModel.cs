/*
 * Describes one configuration row. ProjectConfigurationsDataTableModel returns a list of these as
 * its aaData rows. Each row holds the configuration's id and name, source and destination labels
 * with image references, dates, archive and run state, and per-platform action flags. It also
 * carries license details, flags for showing impersonation scripts, errors, scheduling and
 * migration phase.
 */
using mireza.Migration.Core;
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using PoweredBy.Domain.Json;
using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Projects
{
    public class ProjectConfigurationModel
    {
        public ProjectConfigurationModel()
        {
        }
        
        public Guid Id { get; set; }

        /// <summary>
        /// When Newtonsoft serializes or deserializes Name, SanitizeJsonConvertor handles the
        /// value.
        /// </summary>
        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string Name { get; set; }

        public string Source { get; set; }

        public string SourcePlatformImage { get; set; }

        public string Destination { get; set; }

        public string DestinationPlatformImage { get; set; }

        /// <summary>
        /// Kept as text, separate from the DateTime properties below.
        /// </summary>
        public string Date { get; set; }

        /// <summary>When the configuration was created (the sort key of the "created on" column).</summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>When the configuration last ran (the sort key of the "last executed" column); null when unknown.</summary>
        public DateTime? LastExecutedDate { get; set; }

        public int Archive { get; set; }

        public bool InProgress { get; set; }

        public bool InQueue { get; set; }

        public bool ShowImapAction { get; set; }

        public bool ShowGoogleAction { get; set; }

        public bool ShowOffice365Action { get; set; }

        public bool ShowDropboxAction { get; set; }

        public bool ShowBoxAction { get; set; }

        public bool ShowFileSystemAction { get; set; }

        public LicenseInfoModel LicenseInfo { get; set; }

        public bool IsNew { get; set; }

        public bool ShowSourceImpersonationScript { get; set; }

        public bool ShowDestImpersonationScript { get; set; }

        /// <summary>
        /// Collects the errors recorded against this configuration.
        /// </summary>
        public List<ConfigurationError> ConfigurationErrors { get;  set; }

        public bool Scheduled { get; set; }


        public string ScheduleInfo { get; set; }


        /// <summary>
        /// Stored as a number, with MigrationPhaseDescription holding the matching text.
        /// </summary>
        public int MigrationPhase { get; set; }

        public string MigrationPhaseDescription { get; set; }


        public DateTime? ScheduleOn { get; set; }


        public ProjectConfigurationType State { get; set; }


        public ConfigurationType ConfigurationType { get; set; }
    }
}
