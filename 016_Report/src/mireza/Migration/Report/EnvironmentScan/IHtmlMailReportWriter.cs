/*
 * Declares one operation that writes an HTML mail-scan report into an output directory from the
 * configuration, the scan results and a list of strings named reports.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using System.Collections.Generic;

namespace mireza.Migration.Report.EnvironmentScan
{
    public interface IHtmlMailReportWriter
    {
        void GenerateReport(Configuration configuration, string outputDirectory, MailScanResults scanResults, List<string> reports);
    }
}
