namespace PoweredBy.Common.Models
{
    public enum ExportMigrationHistoryFromRedisToSqliteState
    {
        /// <summary>
        /// None is the zero value, the state of an unset field.
        /// </summary>
        None,
        InProgress,    
        Failed,        
        Success,       
        AlreadyRunning,
        OverallMigrationInQueueOrProgress
    }
}
