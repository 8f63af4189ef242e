/*
 * Supplies folder nodes for browsing the local file system. The root level combines the drives
 * from FolderNode2.ListDrives with the folders from DriveFolderNode.LoadRootFolders, and each
 * lower level asks its parent node for its sub-folders. Every loaded node is cached by id, and the
 * parent is marked as having no further pages, because results always come back in one batch.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.FileSystem
{
    /// <summary>
    /// provides functionalities for navigation through folder's structure on file system
    /// </summary>
    public class FileSystemFolderExplorer : BaseFolderExplorer<FileSystemFolderExplorer.BaseFolderNode>
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion


        /// <inheritdoc />
        public FileSystemFolderExplorer(string userEmail) : base()
        {

        }

        #region Overrides

        /// <inheritdoc />
        protected override string RootId => string.Empty;


        /// <inheritdoc />
        protected override Task<IList<BaseFolderNode>> LoadFromSourceAsync(string folderId, BaseFolderNode folderNode, string subrootId)
        {
            // The root is requested with an empty folder id; every other id loads its children
            // from the node that was passed in.
            var result = folderId == RootId ? LoadRootNodes() : folderNode.GetSubFolders();

            //Save
            foreach (var item in result)
            {
                // TryAdd keeps the first node cached under an id, so a node loaded again does not
                // replace it.
                _foldersById.TryAdd(item.Id, item);
            }

            folderNode.HasMorePages = false;

            return Task.FromResult(result);
        }

        /// <inheritdoc />
        protected override BaseFolderNode CreateNodeInstance(string id, string name, string owner, DateTime? lastModified)
        {
            // Ids that DriveFolderNode recognises as drives become drive nodes built from the id
            // alone. All others keep their name, owner and modified time.
            if (!DriveFolderNode.IsDrive(id))
            {
                return new FolderNode2(id, name, owner, lastModified);
            }

            return new DriveFolderNode(id, false);
        }

        #endregion

        private IList<BaseFolderNode> LoadRootNodes()
        {
            var nodes = new List<BaseFolderNode>(FolderNode2.ListDrives());

            // If loading the root folders fails, the error is logged and the drive list is still
            // returned.
            try
            {
                var folderNodes = DriveFolderNode.LoadRootFolders();
                nodes.AddRange(folderNodes);
            }
            catch (Exception e)
            {
                Logger.Error(e, "An exception occurred");
            }

            return nodes;
        }

        public abstract class BaseFolderNode : FolderNode
        {
            #region Ctor

            /// <inheritdoc />
            protected BaseFolderNode(string id, string name, string owner, DateTime? lastModified)
                : base(id, name, owner, lastModified, false)
            {
            }

            #endregion

            #region Abstract Methods

            /// <summary>
            /// Each node type supplies its own child folders, and LoadFromSourceAsync calls this
            /// for every level below the root.
            /// </summary>
            public abstract IList<BaseFolderNode> GetSubFolders();

            #endregion
        }
    }
}
