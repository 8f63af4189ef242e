/*
 * Disposable contract: initialise with parameters, process persistent history items, and report
 * whether aggregation has ended.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.MigrationStats.Interfaces;

public interface IStatsProcessor : IDisposable
{
    void Initialise(StatsProcessorParameters parameters);
    void ProcessPeristentHistoryItems();
    bool EndAggregation { get; }
}
