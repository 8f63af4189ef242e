/*
 * Extends the base scan-unit CSV layout with seven Box permission-role columns, each headed by its
 * own property name.
 */
using System;
using System.Linq;
using CsvHelper.Configuration;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping
{
    public class BoxEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<BoxEnvironmentScanUnit>
    {
        public BoxEnvironmentScanUnitCsvMapping() 
        {

            // The base constructor has already advanced ColumnIndex to 13, so CoOwner lands at
            // index 13 and Uploader, the last, lands at 19.
            Map(m => m.CoOwner).Name(nameof(BoxEnvironmentScanUnit.CoOwner)).Index(ColumnIndex++);
            Map(m => m.Editor).Name(nameof(BoxEnvironmentScanUnit.Editor)).Index(ColumnIndex++);
            Map(m => m.ViewerUploader).Name(nameof(BoxEnvironmentScanUnit.ViewerUploader)).Index(ColumnIndex++);
            Map(m => m.PreviewerUploader).Name(nameof(BoxEnvironmentScanUnit.PreviewerUploader)).Index(ColumnIndex++);
            Map(m => m.Viewer).Name(nameof(BoxEnvironmentScanUnit.Viewer)).Index(ColumnIndex++);
            Map(m => m.Previewer).Name(nameof(BoxEnvironmentScanUnit.Previewer)).Index(ColumnIndex++);
            Map(m => m.Uploader).Name(nameof(BoxEnvironmentScanUnit.Uploader)).Index(ColumnIndex++);
        }
    }
}
