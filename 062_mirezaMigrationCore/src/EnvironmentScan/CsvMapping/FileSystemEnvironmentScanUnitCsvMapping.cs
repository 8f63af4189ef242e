/*
 * Defines the CSV column layout for file-system scan units by adding one column per access right
 * to the shared scan-unit mapping. The base constructor runs first. Each mapping here then takes
 * the next position from the inherited ColumnIndex counter, so these columns follow whatever the
 * base placed and appear in the order written.
 */
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.CsvMapping {
    public class FileSystemEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<FileSystemEnvironmentScanUnit> {
        public FileSystemEnvironmentScanUnitCsvMapping() : base() {
            // ColumnIndex++ passes the current value and then advances the counter. Moving or
            // inserting a line here shifts the index of every later column.
            this.Map(m => m.FullControl).Name("FullControl").Index(ColumnIndex++);
            this.Map(m => m.TraverseFolderExecuteFile).Name("TraverseFolderExecuteFile").Index(ColumnIndex++);
            this.Map(m => m.ListFolderReadData).Name("ListFolderReadData").Index(ColumnIndex++);
            this.Map(m => m.ReadAttributes).Name("ReadAttributes").Index(ColumnIndex++);
            this.Map(m => m.ReadExtendedAttributes).Name("ReadExtendedAttributes").Index(ColumnIndex++);
            this.Map(m => m.CreateFilesWriteData).Name("CreateFilesWriteData").Index(ColumnIndex++);
            this.Map(m => m.CreateFoldersAppendData).Name("CreateFoldersAppendData").Index(ColumnIndex++);
            this.Map(m => m.WriteAttributes).Name("WriteAttributes").Index(ColumnIndex++);
            this.Map(m => m.WriteExtendedAttributes).Name("WriteExtendedAttributes").Index(ColumnIndex++);
            this.Map(m => m.DeleteSubdirectoriesAndFiles).Name("DeleteSubdirectoriesAndFiles").Index(ColumnIndex++);
            this.Map(m => m.Remove).Name("Remove").Index(ColumnIndex++);
            this.Map(m => m.ReadPermissions).Name("ReadPermissions").Index(ColumnIndex++);
            this.Map(m => m.ChangePermissions).Name("ChangePermissions").Index(ColumnIndex++);
            this.Map(m => m.TakeOwnership).Name("TakeOwnership").Index(ColumnIndex++);
        }
    }
}
