using mireza.Migration.Core.EnvironmentScan;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Report.EnvironmentScan
{
    /// <summary>
    /// Interface for the HTML FileReport writer
    /// </summary>
    public interface IHtmlFileReportWriter
    {
        /// <summary>
        /// Writes a single user entry to the html report
        /// </summary>
        void WriteSingleUserFileReportRow(ScanProcessUserContextBase userContext);

        /// <summary>
        /// Writes the summary records to the file report previously known as the dataoverview
        /// </summary>
        void WriteFileReportSummary(FileReportDataBase analysisData, DateTime datetime, List<string> reportNames);
    }
}
