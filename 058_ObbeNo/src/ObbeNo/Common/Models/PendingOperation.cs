/*
 * Bit flags for pending operations, which callers can combine with OR.
 */
using System;

namespace MelveVia.Grpc.Common.Models.Enums
{
    [Flags]
    public enum PendingOperation
    {
        None                          = 0,
        UnmoveableMigration           = 1 << 0,
        ProcessingMigrationLogs       = 1 << 1,
        ProcessingMigrationHistory    = 1 << 2,
        ProcessingHistoryAndLogs      = ProcessingMigrationHistory | ProcessingMigrationLogs,
        /// <summary>
        /// Implicit values continue after 6, so OperationsInProgress is 7 and Unknown is 8.
        /// </summary>
        OperationsInProgress,
        Unknown
    }
}
