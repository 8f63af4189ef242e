namespace PoweredBy.Common.Models
{
    public enum ImportMigrationItemsState
    {
        /// <summary>
        /// An unset field reads as None, the zero value.
        /// </summary>
        None,
        InProgress,
        Completed    
    }
}
