/*
 * Lays out CSV columns for Google Drive scan units after the shared base columns. Each column is
 * numbered from the inherited ColumnIndex counter in the order the Map calls appear.
 */
using System;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping {
    public class GoogleDriveEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<GoogleDriveEnvironmentScanUnit> {
        public GoogleDriveEnvironmentScanUnitCsvMapping() : base() {
            this.Map(m => m.Owner).Name("Owner").Index(ColumnIndex++);
            // ParentIds is passed through ListToStringConverter to fit into a single cell. The
            // role columns below have no converter and use CsvHelper's default handling.
            this.Map(m => m.ParentIds).Name("ParentIds").TypeConverter<ListToStringConverter<string>>().Index(ColumnIndex++);
            this.Map(m => m.OwnedExternally).Name("OwnedExternally").Index(ColumnIndex++);
            this.Map(m => m.IsSharedDrive).Name("IsSharedDrive").Index(ColumnIndex++);
            this.Map(m => m.Owners).Name("Owners").Index(ColumnIndex++);
            this.Map(m => m.Commenters).Name("Commenters").Index(ColumnIndex++);
            this.Map(m => m.Writers).Name("Writers").Index(ColumnIndex++);
            this.Map(m => m.Readers).Name("Readers").Index(ColumnIndex++);
            this.Map(m => m.Organizers).Name("Organizers").Index(ColumnIndex++);
        }
    }
}
