/*
 * Builds a new aggregator on each call, using the store creator it was given at construction. Each
 * instance opens its own stores and creates its tables when it is created.
 */
using System;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Core.EnvironmentScan.Statistics
{
    public class EnvironmentStatisticsAggregatorFactory : IEnvironmentStatisticsAggregatorFactory
    {
        private readonly IDbAccessCreator _dbAccessCreator;

        /// <summary>
        /// Rejects a null creator here rather than at each CreateStatisticsAgregator call.
        /// </summary>
        public EnvironmentStatisticsAggregatorFactory(IDbAccessCreator dbAccessCreator)
        {
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
        }

        public IEnvironmentStatisticsAggregator CreateStatisticsAgregator(Configuration configuration, EnvironmentScanReportType reportType, ScanSourceOption scanSourceOption)
        {
            return new EnvironmentStatisticsAggregator(configuration, reportType, scanSourceOption, _dbAccessCreator);
        }
    }
}
