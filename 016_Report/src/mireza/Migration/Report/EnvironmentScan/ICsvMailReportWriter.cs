using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using System.Collections.Generic;

namespace mireza.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// Writes the mail scan results as CSV files into a folder and returns the names of the files
    /// created.
    /// </summary>
    public interface ICsvMailReportWriter
    {
        /// <summary>
        /// The parameters of the method are the results and the location where the reports should be written to.
        /// The result is a list of all the file names actually generated in the given location.
        /// </summary>
        List<string> GenerateReports(MailScanResults results, string outputFolder, bool showAdditionalInformation);
    }
}
