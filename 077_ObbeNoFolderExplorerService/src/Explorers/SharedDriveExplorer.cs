using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using global::Google.Apis.Drive.v2;
using DriveFile = global::Google.Apis.Drive.v2.Data.File;

namespace PoweredBy.FolderExplorerService
{
    /// <summary>
    /// Browses the target's Google shared drives (the folder explorer's Google Drive destination):
    /// the root lists the shared drives the import admin reaches with domain admin access, a drive
    /// or a folder lists its child folders that are not trashed, page by page.
    /// </summary>
    public class SharedDriveExplorer : BaseFolderExplorer<FolderNode>
    {
        private const string Root = "root";
        private readonly Configuration _configuration;
        private readonly DriveService _driveService;

        public SharedDriveExplorer(Configuration configuration) : base()
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(configuration.GMailAdminName, nameof(configuration.GMailAdminName));
            _configuration = configuration;
            _driveService = new GoogleServiceFactory(configuration).Drive(configuration.GMailAdminName, false);
        }

        protected override string RootId => Root;

        protected override Task<IList<FolderNode>> LoadFromSourceAsync(string folderId, FolderNode folderNode, string subrootId)
        {
            return Task.Run(() =>
            {
                IList<FolderNode> nodes = folderId == Root ? ListSharedDrives() : ListFolders(folderId);
                folderNode.HasMorePages = false;
                return nodes;
            });
        }

        private IList<FolderNode> ListSharedDrives()
        {
            IList<FolderNode> nodes = new List<FolderNode>();
            DrivesResource.ListRequest request = _driveService.Drives.List();
            request.MaxResults = 99;
            request.UseDomainAdminAccess = true;
            do
            {
                var page = request.ExecuteWithRetry(_configuration, isExport: false);
                foreach (var drive in page?.Items ?? new List<global::Google.Apis.Drive.v2.Data.Drive>())
                {
                    nodes.Add(CreateFolderNode(drive.Id, drive.Name, null, null));
                }
                request.PageToken = page?.NextPageToken;
            } while (!string.IsNullOrEmpty(request.PageToken));

            return nodes;
        }

        private IList<FolderNode> ListFolders(string folderId)
        {
            IList<FolderNode> nodes = new List<FolderNode>();
            string pageToken = null;
            do
            {
                FilesResource.ListRequest request = _driveService.Files.List();
                request.Q = $"'{folderId}' in parents and mimeType = '{Defaults.FolderMimeType}' and trashed = false";
                request.Corpora = "allDrives";
                request.IncludeItemsFromAllDrives = true;
                request.SupportsAllDrives = true;
                request.PageToken = pageToken;
                var page = request.ExecuteWithRetry(_configuration, isExport: false);
                foreach (DriveFile file in page?.Items ?? new List<DriveFile>())
                {
                    nodes.Add(CreateFolderNode(file.Id, file.Title, file.OwnerNames?.Count > 0 ? file.OwnerNames[0] : null,
                        file.ModifiedDateDateTimeOffset?.UtcDateTime));
                }
                pageToken = page?.NextPageToken;
            } while (!string.IsNullOrEmpty(pageToken));

            return nodes;
        }

        protected override FolderNode CreateNodeInstance(string id, string name, string owner, DateTime? lastModified)
        {
            return new FolderNode(id, name, owner, lastModified);
        }
    }
}
