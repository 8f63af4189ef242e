/*
 * Maps each scan error to a two-column CSV row: the user id in column 0 and the error message in
 * column 1.
 */
using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    /// <summary>
    /// The scan error csv mapping.
    /// </summary>
    public class ScanErrorCsvMapping : ClassMap<ScanError>
    {
        public ScanErrorCsvMapping()
        {
            Map(e => e.UserId).Name("User Id").Index(0); 
            Map(e => e.Message).Name("Error Message").Index(1);
        }
    }
}
