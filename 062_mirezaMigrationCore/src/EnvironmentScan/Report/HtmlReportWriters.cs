/*
 * Declares the HTML report writers for environment scans: a file report writer made per
 * configuration and output folder, and a mail report writer.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.Report
{
   public interface IHtmlFileReportWriter
   {
      /// <summary>
      /// Writes a single user's row from that user's context. The summary call then takes the
      /// aggregate data, a timestamp and the names of the reports.
      /// </summary>
      void WriteSingleUserFileReportRow(ScanProcessUserContextBase userContext);
      void WriteFileReportSummary(FileReportDataBase analysisData, System.DateTime datetime, List<string> reportNames);
   }

   public interface IHtmlFileReportWriterFactory
   {
      IHtmlFileReportWriter CreateHtmlFileReportWriter(
         Configuration configuration,
         string outputFolderPath);
   }

   public interface IHtmlMailReportWriter
   {
      /// <summary>
      /// Writes the mail report from the configuration, the scan options and results, and a list of
      /// report names.
      /// </summary>
      void GenerateReport(Configuration configuration, BaseScanEnvironmentOptions options, MailScanResults scanResults, List<string> reports);
   }
}
