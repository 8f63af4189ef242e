/*
 * Tallies, as long counters, how often each file system access right was found during a scan, one
 * property per right from FullControl to TakeOwnership, on top of whatever PermissionCountBase
 * carries.
 */
namespace mireza.Migration.Core.EnvironmentScan.FileSystem
{
    public class FileSystemPermissionCount : PermissionCountBase
    {
        public long FullControl { get; set; }
        public long TraverseFolderExecuteFile { get; set; }
        public long ListFolderReadData { get; set; }
        public long ReadAttributes { get; set; }
        public long ReadExtendedAttributes { get; set; }
        public long CreateFilesWriteData { get; set; }
        public long CreateFoldersAppendData { get; set; }
        public long WriteAttributes { get; set; }
        public long WriteExtendedAttributes { get; set; }
        public long DeleteSubdirectoriesAndFiles { get; set; }
        /// <summary>
        /// Named Delete here, while FileSystemEnvironmentScanUnit has no Delete property and has
        /// Remove instead.
        /// </summary>
        public long Delete { get; set; }
        public long ReadPermissions { get; set; }
        public long ChangePermissions { get; set; }
        public long TakeOwnership { get; set; }
    }
}
