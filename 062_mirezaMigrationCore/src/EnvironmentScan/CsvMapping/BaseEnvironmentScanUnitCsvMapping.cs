/*
 * Non-generic shorthand for the generic CSV mapping bound to BaseEnvironmentScanUnit; it adds
 * nothing of its own.
 */
namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    public class BaseEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<BaseEnvironmentScanUnit>
    {
        public BaseEnvironmentScanUnitCsvMapping() { }
    }
}
