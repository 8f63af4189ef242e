/*
 * Converts SharePoint deployment-manifest objects into the report records used by an environment
 * scan. Lists become report lists. Folders and files become report items with their depth, and
 * with a parent id when the platform is not MigrationTool. It also holds the file names and path
 * templates for the scan's trace, zip and history output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.DeploymentManifest;
using Pri.LongPath;

namespace mireza.Migration.SharePoint.MigrationApi.EnvironmentScan
{
    public static class EnvironmentScanHelper
    {
        public const string TRACE_FILENAME = "EnvironmentScan.Trace.txt";
        public const string ENV_SCAN_ZIP_FILENAME = "EnvironmentReportScan.zip";
        /// <summary>
        /// {0} is filled in by string formatting to tell history copies of the zip apart.
        /// </summary>
        public const string ENV_SCAN_ZIP_HISTORY_FILENAME = "EnvironmentReportScan.{0}.zip";
        /// <summary>
        /// {0} is the report directory, so history files go in a History subfolder beneath it.
        /// </summary>
        public const string ENV_SCAN_HISTORY_PATH = @"{0}\History";
        public const short MAX_HISTORY_ITEMS = 10;


        public static string GetEnvScanZipFullPathname(string reportDirectory)
        {
            // Uses the long-path Path, so deep report directories still combine correctly.
            return Path.Combine(reportDirectory, ENV_SCAN_ZIP_FILENAME);
        }

        public static InternalSharePointList GetReportLibrary(SPDocumentLibrary documentLibrary)
        {
            return new InternalSharePointList
            {
                Id = new Guid(documentLibrary.Id),
                Title = documentLibrary.Title,
                ServerRelativeUrl = documentLibrary.RootFolderUrl,
                BaseType = documentLibrary.BaseType.ToString(),
                EnableVersioning = documentLibrary.EnableVersioning,
                Created = documentLibrary.Created,
                Modified = documentLibrary.Modified
            };
        }

        public static InternalSharePointItem GetReportItem(Configuration configuration, List<SharePointRoleAssignment> roleAssignments, SPFolder folder, bool hasUniqueRoleAssignments, ObjectSharingSettings objectSharingSettings)
        {
            // A folder record always has size 0 and IsFolder true.
            var r = new InternalSharePointItem(configuration,null)
            {
                HasUniqueRoleAssignments = hasUniqueRoleAssignments,
                ItemId = folder.ListItemIntId,
                SharePointRoleAssignment = roleAssignments,
                IsFolder = true,
                Created = folder.TimeCreated,
                LastModified = folder.TimeLastModified,
                UniqueId = folder.Id,
                CheckOutType = 2,
                ObjectSharingSettings = objectSharingSettings,
                Name = folder.Name,
                ServerRelativeUrl = folder.Url,
                FileSize = 0
            };

            // Remove  {}  from GUID. used due to mixture of 2010 and O365 Migration tool, 
            if (configuration.MigrationPlatform != MigrationPlatformExport.MigrationTool)
                r.ParentId = folder.ParentFolderId?.ToLower().Trim('{', '}') ?? string.Empty;

            // Depth comes from the folder's server-relative URL, which is set just above.
            r.FolderDepth = PathHelper.GetFolderDepth(r.ServerRelativeUrl);

            return r;
        }

        public static InternalSharePointItem GetReportItem(Configuration configuration, List<SharePointRoleAssignment> roleAssignments, SPFile file, bool hasUniqueRoleAssignments, ObjectSharingSettings objectSharingSettings)
        {
            var r = new InternalSharePointItem(configuration, null)
            {
                HasUniqueRoleAssignments = hasUniqueRoleAssignments,
                ItemId = file.ListItemIntId,
                SharePointRoleAssignment = roleAssignments,
                IsFolder = false,
                Created = file.TimeCreated,
                LastModified = file.TimeLastModified,
                UniqueId = file.Id,
                CheckOutType = 2,
                ObjectSharingSettings = objectSharingSettings,
                Name = file.Name,
                ServerRelativeUrl = file.Url,
                FileSize = GetFileSize(file)
            };
            // Depth is computed from the file URL set in the initialiser.
            r.FolderDepth = PathHelper.GetFolderDepth(r.ServerRelativeUrl);

            // The parent id is lower-cased and stripped of braces, and null becomes empty:
            // "{AB-12}" becomes "ab-12". On the MigrationTool platform, ParentId is left unset.
            if (configuration.MigrationPlatform != MigrationPlatformExport.MigrationTool)
                r.ParentId = file.ParentId?.ToLower().Trim('{', '}') ?? string.Empty;

            return r;
        }

        /// <summary>
        /// A null manifest, a missing "FileSize" attribute or a value that is not a number all give
        /// 0. For example "2048" gives 2048, and "2kb" gives 0.
        /// </summary>
        private static long GetFileSize(SPFile fileManifest)
        {
            string attributeFileSize = fileManifest?.AnyAttr?.FirstOrDefault(p => p.Name == "FileSize")?.Value;

            if (!long.TryParse(attributeFileSize, out var fileSize))
                return 0;

            return fileSize;
        }
    }
}
