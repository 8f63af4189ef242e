/*
 * Holds one configuration's migration readiness result and works out whether it is still a
 * finished, current result.
 */
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Linq;

namespace PoweredBy.DataAccess.Models.MigrationReadiness
{
    public class MigrationReadinessEntry
    {
        public Guid ConfigurationId { get; set; }
        public string? ImportDomain { get; set; }
        public DateTime? CompletedDate { get; set; }
        public MigrationReadinessWarning Warnings { get; set; }
        public string? ResultsPath { get; set; }
        public MigrationReadinessStatus Status { get; set; }
        public DateTime? ConfigurationChangedOn { get; set; }
        public bool IsCompleted
        {
            get
            {
                MigrationReadinessStatus[] statuses = new MigrationReadinessStatus[] { MigrationReadinessStatus.Completed,MigrationReadinessStatus.Failed};
                if (CompletedDate != null)
                {
                    // Results count only if they come after the last configuration change, and the
                    // comparison is strict: CompletedDate 10:00 with ConfigurationChangedOn 10:00
                    // or 11:00 gives false.
                    if (ConfigurationChangedOn == null || CompletedDate > ConfigurationChangedOn)
                    {
                        // Failed counts as finished too, so IsCompleted does not mean the check
                        // passed.
                        return statuses.Contains(Status);
                    }
                }

                return false;
            }
        }

    }
}
