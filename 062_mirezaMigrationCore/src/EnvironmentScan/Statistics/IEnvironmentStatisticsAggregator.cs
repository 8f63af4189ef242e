/*
 * Declares an aggregator of environment scan statistics. It returns file and email summaries, file
 * errors and mail results, and Clear empties it. A factory chooses the aggregator from the
 * configuration, the report type and the scan source.
 */
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.EnvironmentScan.Statistics.File;

namespace mireza.Migration.Core.EnvironmentScan.Statistics
{
   public interface IEnvironmentStatisticsAggregator
   {
      FileReportDataBase GetSummaryFileReport();
      EmailStats GetSummaryEmailReport();

      IEnumerable<ScanErrorEntity> GetFileErrorsDeffered();

      MailScanResults GetMailResultStats();
      void Clear();
   }

   public interface IEnvironmentStatisticsAggregatorFactory
   {
      IEnvironmentStatisticsAggregator CreateStatisticsAgregator(
         Configuration configuration,
         EnvironmentScanReportType reportType, 
         ScanSourceOption scanSourceOption);
   }
}
