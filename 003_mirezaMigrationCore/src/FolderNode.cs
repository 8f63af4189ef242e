namespace mireza.Migration.Core
{
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Folder tree node. Subfolders are unique by Id, and paging state is tracked for lazy loading.
    /// </summary>
    public class FolderNode : FolderInfo
    {
        private readonly List<FolderNode> _folders;

        private readonly HashSet<string> _ids;

        private bool _hasMorePages;

        private bool _hasSubfoldersLoaded;

        public FolderNode(string id, string name, string owner, DateTime? lastModified, bool isSubroot = false)
            : base(id, name, owner, lastModified, isSubroot)
        {
            _folders = new List<FolderNode>();
            _ids = new HashSet<string>();
            // A new node assumes more pages exist until a caller clears the flag.
            _hasMorePages = true;
        }

        public IEnumerable<FolderNode> Subfolders => _folders.AsReadOnly();

        public bool HasMorePages
        {
            get => _hasMorePages;

            set => _hasMorePages = value;
        }

        public bool HasSubfoldersLoaded
        {
            get => _hasSubfoldersLoaded;

            set => _hasSubfoldersLoaded = value;
        }

        /// <summary>
        /// Copies the node without its children or paging state.
        /// </summary>
        public FolderInfo ToFolderInfo()
        {
            return new FolderInfo(this.Id, this.Name, this.Owner, this.LastModified, this.IsSubroot)
                       {
                           HasSubfolders = this.HasSubfolders
                       };
        }

        /// <summary>
        /// Adds subfolder if not currently in dictionary
        /// </summary>
        /// <param name="node">Subfolder</param>
        public void TryAddSubfolder(FolderNode node)
        {
            // The id is checked and added under the lock, so two threads cannot add the same id
            // and no read of _ids runs while another thread writes it.
            lock (_folders)
            {
                if (!_ids.Contains(node.Id))
                {
                    _ids.Add(node.Id);
                    _folders.Add(node);
                }
            }
        }
    }
}
