/*
 * Reads total migration statistics for a configuration. The application name is parsed as a GUID,
 * so a non-GUID name throws; it is passed with the SQL connection string and database provider to
 * a TotalStatisticsReader.
 */
namespace PoweredBy.Web.ZenroVoApi
{
    using mireza.Migration.Core;
    using mireza.Migration.Core.TotalStats;

    /// <summary>
    /// <inheritdoc cref="IMigrationStatistics"/>.
    /// </summary>
    public class MigrationStatistics : IMigrationStatistics
    {
        public TotalStatistics GetTotalStatistics(Configuration configuration)
        {
            var statisticsReader = new TotalStatisticsReader(
                System.Guid.Parse(configuration.ApplicationName),
                configuration.SqlConnectionString,
                configuration.DatabaseProvider);

            var totalStatistics = statisticsReader.Get();
            return totalStatistics;
        }
    }
}
