/*
 * Contract Program relies on: initialise once, call ProcessPeristentHistoryItems repeatedly until
 * EndAggregation is true, then dispose.
 */
using System;
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationStats.Processor.Interfaces
{
    public interface IStatsProcessor : IDisposable
    {
        void Initialise(StatsProcessorParameters parameters);
        void ProcessPeristentHistoryItems();
        bool EndAggregation { get; }
    }
}
