/*
 * Carries everything one migration status view needs: whether start and cancel are allowed, the
 * state text with its progress percent, history, totals, the archive id, a completion summary,
 * report info and volume cap state. All members are plain settable properties with no logic.
 */
using PoweredBy.Common.Models.VolumeCap;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Web.Models.Statistics;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;

namespace PoweredBy.Web.Models.Statistics
{
    public class TotalMigrationDataModel
    {
        public bool StartEnable { get; set; }

        public bool CancelEnable { get; set; }

        public string ProcessState { get; set; }

        /// <summary>
        /// Plain int with no check, so nothing here keeps it within 0 to 100.
        /// </summary>
        public int ProgressPercent { get; set; }

        public MigrationProcessHistoryModel ProcessHistory { get; set; }

        public MigrationProcessState MigrationProcessState { get; set; }

        public TotalStatisticsData TotalStatistics { get; set; }

        public int ArchiveId { get; set; }

        public MigrationCompleteSummary MigrationCompleteSummary { get; set; }

        public GenerateReportCompletedInfo ReportInfo { get; set; }

        public VolumeCapModel VolumeCapState { get; set; }
    }
}
