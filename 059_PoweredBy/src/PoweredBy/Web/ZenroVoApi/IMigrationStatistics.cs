using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.TotalStats;

namespace PoweredBy.Web.ZenroVoApi
{
    /// <summary>
    /// Computes totals for one configuration.
    /// </summary>
    public interface IMigrationStatistics
    {
        TotalStatistics GetTotalStatistics(Configuration configuration);
    }
}
