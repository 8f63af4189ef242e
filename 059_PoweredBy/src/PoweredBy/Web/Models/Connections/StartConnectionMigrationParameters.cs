namespace PoweredBy.Web.Models.Connections
{
    using PoweredBy.Web.Enums;
    using PoweredBy.Web.Models.Progress;

    /// <summary>
    /// Simple data container for starting a migration.
    /// </summary>
    public class StartConnectionMigrationParameters : ProgressParameters
    {
        /// <summary>
        /// All progress fields come from ProgressParameters; only the start mode is added.
        /// </summary>
        public StartConnectionMigrationParameters()
        {
        }

        /// <summary>
        /// Get or set the start mode.
        /// </summary>
        public PoweredBy.Web.Enums.StartMode Mode { get; set; }
    }
}
