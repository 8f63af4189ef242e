using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Box.Interface;
using mireza.Migration.Box.Models;
using mireza.Migration.Core;

namespace mireza.Migration.Box
{
    /// <summary>
    /// Browses a Box user's folders for the folder explorer: the root is "All Files" (id "0"), and
    /// each folder's subfolders are read through the export service as that user.
    /// </summary>
    public class BoxFolderExplorer : BaseFolderExplorer<FolderNode>
    {
        private readonly IBoxServiceReader _reader;
        private readonly object _setUpLock = new object();
        private bool _isSetUp;

        public BoxFolderExplorer(Configuration configuration, string userEmail) : base()
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
            _reader = new BoxServiceReaderFactory().Create(configuration, string.Empty, userEmail);
        }

        /// <summary>Box's id of a user's root folder ("All Files").</summary>
        protected override string RootId => "0";

        /// <summary>
        /// The folder's subfolders, all at once (the service reads every page), so paging is off.
        /// </summary>
        protected override Task<IList<FolderNode>> LoadFromSourceAsync(string folderId, FolderNode folderNode, string subrootId)
        {
            return Task.Run(() =>
            {
                EnsureSetUp();
                IList<FolderNode> nodes = new List<FolderNode>();
                foreach (var item in _reader.ListFolder(folderId) ?? new List<BoxItem>())
                {
                    if (item != null && "folder".Equals(item.Type, StringComparison.Ordinal))
                    {
                        nodes.Add(CreateFolderNode(item.Id, item.Name, item.OwnedBy?.Login, item.ModifiedAt));
                    }
                }

                folderNode.HasMorePages = false;
                return nodes;
            });
        }

        protected override FolderNode CreateNodeInstance(string id, string name, string owner, DateTime? lastModified)
        {
            return new FolderNode(id, name, owner, lastModified);
        }

        /// <summary>Finds the user's Box id once, before the first listing.</summary>
        private void EnsureSetUp()
        {
            lock (_setUpLock)
            {
                if (!_isSetUp)
                {
                    _reader.SetUp();
                    _isSetUp = true;
                }
            }
        }
    }
}
