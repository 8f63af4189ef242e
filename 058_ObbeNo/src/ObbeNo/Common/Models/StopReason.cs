namespace PoweredBy.Common.Models
{
    public enum StopReason
    {
        /// <summary>
        /// None, the zero value, is what an unset reason reads as.
        /// </summary>
        None,
        UserStopMigration,
        ErrorCapLimitExceeded
    }
}
