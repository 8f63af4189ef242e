/*
 * Plain data holder for the summary of one migration run. It carries the domain, source and
 * destination platforms, elapsed time, item counts by kind and failures, total size, throughput in
 * KB and items per second, version, architecture, server count and an online flag. It has no
 * behavior; callers set every value.
 */
namespace mireza.Migration.Core
{
    public class MigrationData
    {
        public MigrationData()
        {
        }

        public string DomainId { get; set; }

        public string SourcePlatform { get; set; }

        public string DestinationPlatform { get; set; }

        public long ElapsedTime { get; set; }

        public long TotalItems { get; set; }

        public long TotalItemsFailure { get; set; }

        public long TotalEmail { get; set; }

        public long TotalAppointments { get; set; }

        public long TotalContacts { get; set; }

        public long TotalGroups { get; set; }

        public long TotalSize { get; set; }

        public string Version { get; set; }

        public double KbPerSec { get; set; }

        public double ItemsPerSec { get; set; }

        public string PlatformArchitecture { get; set; }

        public long ServerCount { get; set; }

        public bool Online { get; set; }
    }
}
