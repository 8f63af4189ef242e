/*
 * Source of persistent history items for a migration id. It is set up with a SQL connection
 * string, read in batches, and trimmed by a count once a batch is processed.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;

namespace PoweredBy.MigrationStats.Processor.Interfaces
{
    public interface IPersistentHistoryItemReader : IDisposable
    {
        void Initialise(string sqlConnectionString);
        List<PersistentHistoryItem> GetItems(string migrationId);
        void RemoveItems(string migrationId, int count);
    }
}
