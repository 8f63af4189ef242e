/*
 * Enumerates the progress and outcome states of a migration-history export, numbered from None at
 * zero upward.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum ExportMigrationHistoryFromRedisToSqliteState
    {
        None,
        InProgress,    
        Failed,        
        Success,       
        AlreadyRunning,
        OverallMigrationInQueueOrProgress,
        Cancel,
        Completed,
        Ended,
        Error,
        Faulted,
        IsBusy,
        Running,
        Started
    }
}
