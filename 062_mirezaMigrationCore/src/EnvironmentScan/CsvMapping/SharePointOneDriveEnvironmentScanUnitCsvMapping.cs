/*
 * Extends the shared scan-unit CSV mapping with SharePoint and OneDrive state and permission-level
 * columns. These columns are appended after the base class's columns by advancing the inherited
 * ColumnIndex counter.
 */
using mireza.Migration.Core.EnvironmentScan.SharePoint;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    public class SharePointOneDriveEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<SharePointOneDriveEnvironmentScanUnit>
    {
        public SharePointOneDriveEnvironmentScanUnitCsvMapping()
        {           
            // ColumnIndex++ uses the current value and then increments it, so the nine columns
            // follow one another. If ColumnIndex were 5 here, Inheritance would get 5 and Viewer
            // would get 13.
            Map(m => m.Inheritance).Name("Inheritance").Index(ColumnIndex++);
            // The Library property is written under the header Type, not Library.
            Map(m => m.Library).Name("Type").Index(ColumnIndex++);
            Map(m => m.IsCheckedOut).Name("CheckedOut").Index(ColumnIndex++);
            Map(m => m.FullControl).Name("FullControl").Index(ColumnIndex++);
            Map(m => m.Design).Name("Design").Index(ColumnIndex++);
            Map(m => m.Edit).Name("Edit").Index(ColumnIndex++);
            Map(m => m.Contribute).Name("Contribute").Index(ColumnIndex++);
            Map(m => m.Read).Name("Read").Index(ColumnIndex++);
            Map(m => m.Viewer).Name("Viewer").Index(ColumnIndex++);
        }
    }
}
