/*
 * Per-item file system scan record with one int counter per access right, covering the same rights
 * as FileSystemPermissionCount except that the delete right appears as Remove. The second
 * constructor hands a validation result to the base class.
 */
using mireza.Migration.Core.EnvironmentScan.Validation;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class FileSystemEnvironmentScanUnit : BaseEnvironmentScanUnit
    {
        public FileSystemEnvironmentScanUnit() { }
        public FileSystemEnvironmentScanUnit(ScanItemValidationResult validationResult) : base(validationResult) { }
        /// <summary>
        /// Per-item counters are int, while the report-wide totals in FileSystemPermissionCount are
        /// long, so summing many items can exceed int without overflowing the totals.
        /// </summary>
        public int FullControl { get; set; }
        public int TraverseFolderExecuteFile { get; set; }
        public int ListFolderReadData { get; set; }
        public int ReadAttributes { get; set; }
        public int ReadExtendedAttributes { get; set; }
        public int CreateFilesWriteData { get; set; }
        public int CreateFoldersAppendData { get; set; }
        public int WriteAttributes { get; set; }
        public int WriteExtendedAttributes { get; set; }
        public int DeleteSubdirectoriesAndFiles { get; set; }
        public int Remove { get; set; }
        public int ReadPermissions { get; set; }
        public int ChangePermissions { get; set; }
        public int TakeOwnership { get; set; }
    }
}
