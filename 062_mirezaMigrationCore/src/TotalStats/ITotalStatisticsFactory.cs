using System;

namespace mireza.Migration.Core.TotalStats
{
    /// <summary>
    /// Gives the objects that keep the total statistics of a migration: a collector that the
    /// secondary services use to recalculate them, and a reader for the portal and the reports.
    /// </summary>
    public interface ITotalStatisticsFactory
    {
        ITotalStatisticsCollector GetCollector(Guid migrationProcessId);

        ITotalStatisticsCollector GetCollector(Guid migrationProcessId, string domainName);

        ITotalStatisticsReader GetReader(Guid configurationId);
    }

    /// <summary>
    /// Recalculates the total statistics of a migration from its users' statistics.
    /// </summary>
    public interface ITotalStatisticsCollector
    {
        void RecalculateStatistics();
    }

    /// <summary>
    /// Reads the total statistics of a configuration, for all users or for one.
    /// </summary>
    public interface ITotalStatisticsReader
    {
        TotalStatistics Get(string userId = null);
    }
}
