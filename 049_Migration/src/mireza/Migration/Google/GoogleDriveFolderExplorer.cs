using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using global::Google.Apis.Drive.v2;
using DriveFile = global::Google.Apis.Drive.v2.Data.File;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Browses the folders of one user's Google Drive (the folder explorer's Google Drive source):
    /// the children of a folder that are folders and not trashed, page by page, as that user.
    /// </summary>
    public class GoogleDriveFolderExplorer : BaseFolderExplorer<FolderNode>
    {
        private readonly DriveService _driveService;
        private readonly Configuration _configuration;
        private readonly bool _export;

        /// <param name="filesOnlyUser">The user is a Drive-only user (FilesOnlyUser); the Drive is browsed the same way.</param>
        /// <param name="export">Browse with the source (export) service account; else the target's.</param>
        public GoogleDriveFolderExplorer(Configuration configuration, string userEmail, bool filesOnlyUser, bool export) : base()
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
            _configuration = configuration;
            _export = export;
            _driveService = new GoogleServiceFactory(configuration).Drive(userEmail, export);
        }

        protected override string RootId => "root";

        protected override Task<IList<FolderNode>> LoadFromSourceAsync(string folderId, FolderNode folderNode, string subrootId)
        {
            return Task.Run(() =>
            {
                IList<FolderNode> nodes = new List<FolderNode>();
                string pageToken = null;
                do
                {
                    FilesResource.ListRequest request = _driveService.Files.List();
                    request.Q = $"'{folderId}' in parents and mimeType = '{Defaults.FolderMimeType}' and trashed = false";
                    request.PageToken = pageToken;
                    var page = request.ExecuteWithRetry(_configuration, isExport: _export);
                    foreach (DriveFile file in page?.Items ?? new List<DriveFile>())
                    {
                        nodes.Add(CreateFolderNode(file.Id, file.Title, file.OwnerNames?.Count > 0 ? file.OwnerNames[0] : null,
                            file.ModifiedDateDateTimeOffset?.UtcDateTime));
                    }
                    pageToken = page?.NextPageToken;
                } while (!string.IsNullOrEmpty(pageToken));

                folderNode.HasMorePages = false;
                return nodes;
            });
        }

        protected override FolderNode CreateNodeInstance(string id, string name, string owner, DateTime? lastModified)
        {
            return new FolderNode(id, name, owner, lastModified);
        }
    }
}
