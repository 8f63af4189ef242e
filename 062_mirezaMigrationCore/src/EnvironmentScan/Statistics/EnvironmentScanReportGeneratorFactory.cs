/*
 * Builds EnvironmentScanReportGenerator instances for each scan. The mail writers and the data
 * access creator are held once and shared by every generator it makes, while the aggregator and
 * configuration come with each call, and a new HTML file writer is made per call for the options'
 * output folder.
 */
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.Interfaces;
using MelveVia.Grpc.Common.Models;
using System;

namespace mireza.Migration.Core.EnvironmentScan.Statistics
{
    public class EnvironmentScanReportGeneratorFactory : IEnvironmentScanReportGeneratorFactory
    {
        private readonly IHtmlFileReportWriterFactory _htmlFileReportWriterFactory;
        private readonly IHtmlMailReportWriter _htmlMailReportWriter;
        private readonly IDbAccessCreator _dbAccessCreator;
        private readonly ICsvMailReportWriter _csvMailReportWriter;

        public EnvironmentScanReportGeneratorFactory(IHtmlMailReportWriter htmlMailReportWriter,
                                                     IHtmlFileReportWriterFactory htmlFileReportWriterFactory,
                                                     IDbAccessCreator dbAccessCreator,
                                                     ICsvMailReportWriter csvMailReportWriter)
        {
            // A null dependency fails at construction with ArgumentNullException.
            _htmlMailReportWriter = htmlMailReportWriter ?? throw new ArgumentNullException(nameof(htmlMailReportWriter));
            _htmlFileReportWriterFactory = htmlFileReportWriterFactory ?? throw new ArgumentNullException(nameof(htmlFileReportWriterFactory));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
            _csvMailReportWriter = csvMailReportWriter ?? throw new ArgumentNullException(nameof(csvMailReportWriter));
        }

        public IEnvironmentScanReportGenerator CreateScanReportGenerator(IEnvironmentStatisticsAggregator statisticsAggregator,
                                                                         Configuration configuration,
                                                                         BaseScanEnvironmentOptions options)
        {
            // OutputFolderPath is read here, so null options throw NullReferenceException at this
            // line instead of being logged by GenerateFileReport.
            var htmlFileWriter = _htmlFileReportWriterFactory.CreateHtmlFileReportWriter(configuration, options.OutputFolderPath);
            // Each call returns a new generator, so aggregators of different scans are never
            // shared.
            return new EnvironmentScanReportGenerator(configuration, _htmlMailReportWriter, htmlFileWriter, statisticsAggregator, _dbAccessCreator, _csvMailReportWriter);
        }
    }
}
