namespace PoweredBy.Web.Models.DomainStatistics
{
    /// <summary>
    /// Estimate for the rest of a project: the target size in bytes, the bytes still to move
    /// (target minus bytes migrated), the seconds that takes at the project's average rate, and
    /// whether one of the project's migrations is running.
    /// </summary>
    public class CalculatedEstimateModel
    {
        public long EstimatedSize { get; set; }
        public long CalculatedSize { get; set; }
        public long TotalSeconds { get; set; }
        public bool IsMigrationInProgress { get; set; }
    }
}
