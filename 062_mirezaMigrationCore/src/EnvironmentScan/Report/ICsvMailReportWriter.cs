using System.Collections.Generic;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;

namespace mireza.Migration.Core.EnvironmentScan.Report
{
   /// <summary>
   /// Interface for objects that writes an CSV file for reporting purposes.
   /// </summary>
   public interface ICsvMailReportWriter
   {
      /// <summary>
      /// Generates a CSV file based on the information provided, and the location for the file.
      /// </summary>
      /// <param name="results">The results.</param>
      /// <param name="outputFolder">The output folder.</param>
      /// <param name="showAdditionalInformation">if set to <c>true</c>  more information will be shown in file.</param>
      List<string> GenerateReports(MailScanResults results, string outputFolder, bool showAdditionalInformation);
   }
}
