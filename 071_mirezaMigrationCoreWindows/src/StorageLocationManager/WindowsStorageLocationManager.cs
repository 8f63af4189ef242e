/*
 * Supplies the Windows location of archive folders: an Archives folder under the common
 * application folder, with one subfolder per archive id, so archive 42 maps to Archives\42. When
 * Archives is first created, Everyone is granted inheritable full control, while an existing
 * folder keeps its permissions. Path and directory types come from Pri.LongPath.
 */
using mireza.Migration.Core.StorageLocationManager;
using MelveVia.Grpc.Common.Interfaces;
using Pri.LongPath;
using System.Security.AccessControl;

namespace mireza.Migration.Core.Windows.StorageLocationManager
{
    public class WindowsStorageLocationManager : Core.StorageLocationManager.StorageLocationManager, IStorageLocationManager
    {
        public override string GetArchivesFolder(int archiveId, bool createDir)
        {
            var migrationDirectory = Path.Combine(GetCommonApplicationFolder(), "Archives");
            var directoryInfo = new DirectoryInfo(migrationDirectory);

            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
                AllowAccessToUser(migrationDirectory, "Everyone", FileSystemRights.FullControl);
            }

            var archiveDir = Path.Combine(migrationDirectory, archiveId.ToString());

            if (createDir)
                CreateDirectoryIsRequired(archiveDir);

            return archiveDir;
        }

        /// <summary>
        /// Builds a rule for the given account that inherits to subfolders and files, and applies
        /// it to the folder.
        /// </summary>
        private static void AllowAccessToUser(string migrationDirectory, string userName, FileSystemRights fileSystemRights)
        {
            var directorySecurity = new DirectorySecurity(migrationDirectory, AccessControlSections.All);

            var accessRule = new FileSystemAccessRule(
                    userName,
                    fileSystemRights,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);

            // SetAccessRule replaces any existing allow entries for the same account before adding
            // this one, and SetAccessControl writes the updated ACL back to the folder.
            directorySecurity.SetAccessRule(accessRule);
            Directory.SetAccessControl(migrationDirectory, directorySecurity);
        }
    }
}
