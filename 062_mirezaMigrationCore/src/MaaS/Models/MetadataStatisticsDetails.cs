/*
 * Totals reported when a migration completes.
 */
namespace mireza.Migration.Core.MaaS.Models
{
    /// <summary>
    /// Per-category counts: how many items were seen and how many succeeded.
    /// </summary>
    public class MetadataStatistic
    {
        public long TotalCount { get; set; }
        public long SuccessCount { get; set; }
    }
    public class MetadataStatisticsDetails
    {
        public MetadataStatistic Emails { get; set; }
        public MetadataStatistic Documents { get; set; }
        public MetadataStatistic Chats { get; set; }
        /// <summary>
        /// Overall size, kept apart from the per-category counts.
        /// </summary>
        public long Size { get; set; }
    }
}
