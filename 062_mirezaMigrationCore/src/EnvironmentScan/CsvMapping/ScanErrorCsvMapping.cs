/*
 * Defines the CsvHelper column layout for scan error entities: the user id goes in the first
 * column under the header User, and the message goes in the second.
 */
using mireza.Migration.Core.EnvironmentScan.Statistics.File;

using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    public class ScanErrorCsvMapping : ClassMap<ScanErrorEntity>
    {
        public ScanErrorCsvMapping()
        {
            Map(m => m.UserId).Name("User").Index(0);
            Map(m => m.Message).Name("Message").Index(1);
        }
    }
}
