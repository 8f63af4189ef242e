/*
 * Optional tracking values passed with a completion event.
 */
namespace mireza.Migration.Core.MaaS.Models
{
    public class MigrationCompletedTrackingMetadata
    {
        /// <summary>
        /// Nullable, so "no job type given" can be told apart from any real value.
        /// </summary>
        public MigrationJobType? JobType { get; set; }
        public string RelayState { get; set; }
        public string Domain { get; set; }
        public string CorrelationId { get; set; }
    }
}
