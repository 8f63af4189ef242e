using System;
using ObbeNo.Common.Models;

namespace ObbeNo.MigrationStats.Processor.Interfaces
{
    /// <summary>
    /// Initialise must run before any processing; EndAggregation tells the caller to stop polling.
    /// </summary>
    public interface IStatsProcessor : IDisposable
    {
        void Initialise(StatsProcessorParameters parameters);
        void ProcessPeristentHistoryItems();
        bool EndAggregation { get; }
    }
}
