/*
 * Holds aggregated migration statistics for a domain: per-range counts, source and destination
 * platform lists, raw data rows, address entries, totals and the covered day span. FirstMigration
 * and LastMigration are nullable, so they can stay unset.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.DomainStatistics {
    public class Stats {
        public Stats() { }

        public List<RangeCount> RangeCounts { get; set; }
        public List<SourcePlatform> SourcePlatforms { get; set; }
        public List<DestinationPlatform> DestinationPlatforms { get; set; }
        public List<RawData> RawData { get; set; }
        public long? FirstMigration { get; set; }
        public long? LastMigration { get; set; }

        public long Updated { get; set; }
        public List<PoweredBy.Domain.PortalStatistics.Address> Addresses { get; set; }
        public int TotalCount { get; set; }
        public int Days { get; set; }
    }
}
