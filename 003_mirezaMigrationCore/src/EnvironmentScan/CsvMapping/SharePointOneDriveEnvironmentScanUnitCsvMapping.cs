/*
 * Adds permission and library columns to the shared scan-unit CSV layout of its base mapping. The
 * `: base()` call runs before this body, so ColumnIndex starts from whatever value the base
 * constructor left. Each Map call here takes the next position in turn, so these nine columns
 * follow the base columns in the order written.
 */
namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    /// <summary>
    /// The SharePointOneDriveEnvironmentScan unit csv mapping.
    /// </summary>
    public class SharePointOneDriveEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<SharePointOneDriveEnvironmentScanUnit>
    {
        public SharePointOneDriveEnvironmentScanUnitCsvMapping() : base()
        {
            Map(e => e.Inheritance).Name("Permission Inheritance").Index(ColumnIndex++);
            Map(e => e.Library).Name("Library").Index(ColumnIndex++); 
            Map(e => e.IsCheckedOut).Name("Is Checked Out").Index(ColumnIndex++);

            Map(e => e.FullControl).Name("Full Control").Index(ColumnIndex++);
            Map(e => e.Design).Name("Design").Index(ColumnIndex++);
            Map(e => e.Edit).Name("Edit").Index(ColumnIndex++);
            Map(e => e.Contribute).Name("Contribute").Index(ColumnIndex++);
            Map(e => e.Read).Name("Read").Index(ColumnIndex++);
            Map(e => e.Viewer).Name("Restricted Read/View").Index(ColumnIndex++);
        }
    }
}
