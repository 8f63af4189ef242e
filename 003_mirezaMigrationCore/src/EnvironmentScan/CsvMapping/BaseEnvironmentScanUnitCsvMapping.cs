/*
 * CsvHelper class maps for environment scan units. The generic map defines eleven base columns in
 * fixed order, and the non-generic one applies it to BaseEnvironmentScanUnit itself. Subclass maps
 * run this constructor first, so ColumnIndex already stands at 11 when their own Map calls begin
 * and their columns follow these.
 */
using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    public class BaseEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<BaseEnvironmentScanUnit>
    {
        public BaseEnvironmentScanUnitCsvMapping()
        {
        }
    }

    public class BaseEnvironmentScanUnitCsvMapping<T> : ClassMap<T> where T : BaseEnvironmentScanUnit
    {
        public BaseEnvironmentScanUnitCsvMapping()
        {
            Map(e => e.Owner).Name("Owner").Index(ColumnIndex++);
            Map(e => e.Id).Name("Id").Index(ColumnIndex++);

            // When writing, a file of 4096 bytes gives "4096", while a folder gives an empty cell
            // whatever its Size.
            Map(e => e.Size).Name("Size (Bytes)").Index(ColumnIndex++).ConvertUsing(e =>
                                                                                    {
                                                                                        if (!e.IsFolder)
                                                                                        {
                                                                                            return e.Size.ToString();
                                                                                        }
                                                                                        return string.Empty;
                                                                                    });
            Map(e => e.IsFolder).Name("IsFolder").Index(ColumnIndex++);
            Map(e => e.MimeType).Name("Type").Index(ColumnIndex++);

            Map(e => e.SharedExternally).Name("OutsideUsers").Index(ColumnIndex++);
            Map(e => e.Path).Name("Path").Index(ColumnIndex++);
            Map(e => e.PathDepth).Name("Depth").Index(ColumnIndex++);
            Map(e => e.ParentId).Name("ParentId").Index(ColumnIndex++);
            Map(e => e.Limitations).Name("LimitedReason").Index(ColumnIndex++);
            Map(e => e.LimitationsReason).Name("LimitedReasonDetails").Index(ColumnIndex++);
        }

        /// <summary>
        /// Next free column index; it starts at 0 and each ColumnIndex++ in a Map call advances it.
        /// </summary>
        protected int ColumnIndex { get; set; }
    }
}
