/*
 * Gathers the content of a migration-complete summary. This covers a title and several
 * preformatted text blocks, the source and destination platforms with plain and grayscale image
 * strings, success and failure counts, a success percentage, volume cap data and a contacts
 * cleanup flag.
 */
using System.Web;
using PoweredBy.Domain.VolumeSizeValidator;

namespace PoweredBy.Web.Models.Statistics
{
    public class MigrationCompleteSummary
    {
        public MigrationCompleteSummary() { }

        public string Title { get; set; }
        public string StatisticsInformation { get; set; }
        public string StatisticsSummary { get; set; }
        public string SpeedSummary { get; set; }
        public string UsersSuccess { get; set; }
        public string UsersFailed { get; set; }
        public string DownloadResults { get; set; }
        public string SourcePlatform { get; set; }
        public string DestinationPlatform { get; set; }
        public string SourcePlatformImage { get; set; }
        public string DestinationPlatformImage { get; set; }
        public string SourcePlatformImageGrayscale { get; set; }
        public string DestinationPlatformImageGrayscale { get; set; }
        /// <summary>
        /// These counts sit beside the string fields UsersSuccess and UsersFailed, and nothing here
        /// keeps the two in step.
        /// </summary>
        public int UsersSuccessCount { get; set; }
        public int UsersFailedCount { get; set; }
        public float SuccessPercentage { get; set; }
        public VolumeCapExceededModel VolumeCap { get; set; }
        public bool CleanupContactsAvailable { get; set; }
    }
}
