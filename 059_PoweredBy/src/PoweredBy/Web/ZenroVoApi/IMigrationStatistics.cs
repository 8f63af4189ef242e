/*
 * Computes total statistics for one migration configuration.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.TotalStats;

namespace PoweredBy.Web.ZenroVoApi
{
    public interface IMigrationStatistics
    {
        TotalStatistics GetTotalStatistics(Configuration configuration);
    }
}
