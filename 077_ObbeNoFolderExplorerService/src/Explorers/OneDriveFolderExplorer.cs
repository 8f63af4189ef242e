using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;

namespace PoweredBy.FolderExplorerService
{
    /// <summary>
    /// Browses the folders of one user's OneDrive (the folder explorer's Exchange / Office 365
    /// source) through Microsoft Graph with the export connection's application credentials: the
    /// root is the drive's root item, each folder lists its child items that are folders, following
    /// the next-page links.
    /// </summary>
    public class OneDriveFolderExplorer : BaseFolderExplorer<FolderNode>
    {
        private const string Root = "root";
        private readonly GraphClient _graph;
        private readonly string _userAddress;
        private string _driveId;

        public OneDriveFolderExplorer(Configuration configuration, string userAddress) : base()
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userAddress, nameof(userAddress));
            _userAddress = userAddress;
            _graph = new GraphClient(new ConfigurationResolver(configuration, true));
        }

        protected override string RootId => Root;

        protected override async Task<IList<FolderNode>> LoadFromSourceAsync(string folderId, FolderNode folderNode, string subrootId)
        {
            var client = _graph.Application;
            if (_driveId == null)
            {
                var drive = await client.Users[_userAddress].Drive.GetAsync().ConfigureAwait(false);
                _driveId = drive?.Id ?? throw new InvalidOperationException($"The user {_userAddress} has no OneDrive.");
            }

            IList<FolderNode> nodes = new List<FolderNode>();
            var children = client.Drives[_driveId].Items[folderId].Children;
            var page = await children.GetAsync().ConfigureAwait(false);
            while (page != null)
            {
                foreach (DriveItem item in (page.Value ?? new List<DriveItem>()).Where(i => i.Folder != null))
                {
                    nodes.Add(CreateFolderNode(item.Id, item.Name, item.CreatedBy?.User?.DisplayName, item.LastModifiedDateTime?.UtcDateTime));
                }

                page = string.IsNullOrEmpty(page.OdataNextLink) ? null : await children.WithUrl(page.OdataNextLink).GetAsync().ConfigureAwait(false);
            }

            folderNode.HasMorePages = false;
            return nodes;
        }

        protected override FolderNode CreateNodeInstance(string id, string name, string owner, DateTime? lastModified)
        {
            return new FolderNode(id, name, owner, lastModified);
        }

        /// <summary>The export connection's application Graph client (GraphClientBase builds it).</summary>
        private sealed class GraphClient : GraphClientBase
        {
            public GraphClient(IConfigurationResolver resolver) : base(resolver)
            {
            }

            public GraphServiceClient Application => GetApplicationClient() ?? throw new InvalidOperationException("The export connection does not use modern authentication, which the OneDrive folder explorer needs.");
        }
    }
}
