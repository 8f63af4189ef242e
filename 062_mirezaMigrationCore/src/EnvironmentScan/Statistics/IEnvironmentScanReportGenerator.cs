/*
 * Declares a generator that writes file and email scan reports from scan options, and a factory
 * that builds it.
 */
using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core.EnvironmentScan.Statistics
{
   public interface IEnvironmentScanReportGenerator
   {
      void GenerateFileReport(BaseScanEnvironmentOptions options);
      void GenerateEmailReport(BaseScanEnvironmentOptions options);
   }

   public interface IEnvironmentScanReportGeneratorFactory
   {
      /// <summary>
      /// The factory hands the generator a statistics aggregator, from which the reports get their
      /// figures.
      /// </summary>
      IEnvironmentScanReportGenerator CreateScanReportGenerator(
         IEnvironmentStatisticsAggregator statisticsAggregator,
         Configuration configuration,
         BaseScanEnvironmentOptions options);
   }
}
