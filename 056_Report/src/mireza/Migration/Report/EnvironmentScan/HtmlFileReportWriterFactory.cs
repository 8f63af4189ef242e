/*
 * Creates a new HtmlFileReportWriter on each call, passing the configuration and output folder
 * straight through, and keeps no state itself.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.Report;


namespace mireza.Migration.Report.EnvironmentScan
{
    public class HtmlFileReportWriterFactory : IHtmlFileReportWriterFactory
    {
        public HtmlFileReportWriterFactory()
        {
        }

        public IHtmlFileReportWriter CreateHtmlFileReportWriter(Configuration configuration, string outputFolderPath)
        {
            return new HtmlFileReportWriter(configuration, outputFolderPath);
        }
    }
}
