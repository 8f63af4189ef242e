/*
 * Carries one progress message for a configuration's readiness check, with a test status and a
 * validator type kept as a plain integer.
 */
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace PoweredBy.DataAccess.Models.MigrationReadiness
{
    public class MigrationReadinessProgressEntry
    {
        public Guid Id { get; set; }
        public Guid ConfigurationId { get; set; }
        public string? Title { get; set; }
        public string? Message { get; set; }
        public TestStatus Status { get; set; }
        public int ValidatorType { get; set; }
    }
}
