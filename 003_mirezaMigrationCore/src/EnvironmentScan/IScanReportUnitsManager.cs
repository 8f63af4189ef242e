using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// The unit is saved before GenerateReport runs; the mapping is a CsvHelper ClassMap that sets
    /// the report's columns.
    /// </summary>
    public interface IScanReportUnitsManager
    {
        void Save(BaseEnvironmentScanUnit unit);

        void Cleanup();

        /// <summary>
        /// Generate report
        /// </summary>
        /// <param name="fileName">The file to write</param>
        /// <param name="mapping">Mapping class for ScanItemUnit</param>
        /// <returns>Overall status</returns>
        bool GenerateReport(string fileName, ClassMap mapping);
    }
}
