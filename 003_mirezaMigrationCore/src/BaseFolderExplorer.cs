/*
 * Pages through a folder tree held by some source. Each folder node is filled batch by batch until
 * the requested page is covered. ListFoldersAsync lets a subclass adjust its arguments and
 * defaults a null folder id to the root. It then fetches the parent through GetFolderAsync, slices
 * out the page, and concurrently loads the first page of each child not yet loaded, so the child
 * can report whether it has subfolders. Subclasses supply the root id, the node type and the batch
 * loading, and nodes saved through CreateFolderNode are reused from _foldersById across calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace mireza.Migration.Core
{
    public abstract class BaseFolderExplorer<TNode> : IFolderExplorer where TNode : FolderNode
    {
        /// <summary>
        /// Shared by concurrent loads. Within this class only the root node is stored here by
        /// ReadFolderAsync; other folders are found again only if a subclass saves them through
        /// CreateFolderNode.
        /// </summary>
        protected readonly ConcurrentDictionary<string, TNode> _foldersById;

        protected BaseFolderExplorer()
        {
            _foldersById = new ConcurrentDictionary<string, TNode>();
        }

        protected abstract string RootId { get; }
        /// <summary>
        /// Receives the partly filled node; ReadFolderAsync merges each returned child into it with
        /// TryAddSubfolder.
        /// </summary>
        protected abstract Task<IList<TNode>> LoadFromSourceAsync(string folderId, TNode folderNode, string subrootId);
        protected abstract TNode CreateNodeInstance(string id, string name, string owner, DateTime? lastModified);
        public Task<string> GetRootId()
        {
            return Task.FromResult(RootId);
        }

        public async Task<ListFoldersResult> ListFoldersAsync(string folderId, string subrootId, int pageNumber, int pageSize)
        {
            BeforeListFolders(ref folderId, ref subrootId, ref pageNumber, ref pageSize);
            if (folderId == null)
            {
                folderId = RootId;
            }

            TNode folderNode = await GetFolderAsync(folderId, subrootId, pageNumber, pageSize).ConfigureAwait(false);

            // Page numbers start at 1, so page 2 with size 10 skips 10 children and takes the next
            // 10.
            TNode[] parentFolders = folderNode
                .Subfolders
                .Skip(pageSize * (pageNumber - 1))
                .Take(pageSize)
                .Cast<TNode>()
                .ToArray();

            await LoadSubfoldersAsync(parentFolders, subrootId, pageSize).ConfigureAwait(false);

            // TotalCount adds one while the source has more pages, so 25 loaded children with more
            // pending report 26 and callers know another page exists.
            return new ListFoldersResult()
            {
                Items = parentFolders.Select(i => i.ToFolderInfo()).ToArray(),
                TotalCount = folderNode.Subfolders.Count() + (folderNode.HasMorePages ? 1 : 0)
            };
        }

        /// <summary>
        /// Hook that runs before the null check, so a subclass can rewrite any argument, including
        /// setting folderId to null to get the root.
        /// </summary>
        protected virtual void BeforeListFolders(ref string folderId, ref string subrootId, ref int pageNumber, ref int pageSize)
        {

        }

        private async Task LoadSubfoldersAsync(TNode[] parentFolders, string subrootId, int pageSize)
        {
            // Children already marked as loaded are skipped; the rest load in parallel, and all
            // must finish before the page is returned.
            await Task.WhenAll(parentFolders.Where(i => !i.HasSubfoldersLoaded).ToArray()
                        .Select(i => LoadSubfolderAsync(i, subrootId, pageSize))).ConfigureAwait(false);
        }

        /// <summary>
        /// A folder flagged as subroot starts a new hierarchy under its own id; other folders keep
        /// the subroot passed down from their parent.
        /// </summary>
        private string ResetHierarchyToSubroot(TNode folder, string subrootId)
        {
            if (!folder.IsSubroot)
            {
                return subrootId;
            }
            return folder.Id;
        }

        private async Task LoadSubfolderAsync(TNode folder, string subrootId, int pageSize)
        {
            //all subfolders will become the new root if not handled
            string id = ResetHierarchyToSubroot(folder, subrootId);

            // Only the first page is read, which is enough to tell whether the child has any
            // subfolders.
            TNode subfolder = await GetFolderAsync(folder.Id, id, 1, pageSize).ConfigureAwait(false);
            subfolder.HasSubfolders = subfolder.Subfolders.Any();
            subfolder.HasSubfoldersLoaded = true;
        }

        private async Task<TNode> GetFolderAsync(string folderId, string subrootId, int pageNumber, int pageSize)
        {
            _foldersById.TryGetValue(folderId, out TNode folderNode);

            // A null node, or one holding fewer than pageNumber * pageSize children while more
            // pages remain, triggers another batch read, e.g. page 2 of size 10 needs 20 children.
            while (!FolderReadyToList(folderNode, pageNumber, pageSize))
            {
                folderNode = await ReadFolderAsync(folderId, subrootId, folderNode).ConfigureAwait(false);
            }

            return folderNode;
        }

        private bool FolderReadyToList(TNode folderNode, int pageNumber, int pageSize)
        {
            return folderNode != null && (folderNode.Subfolders.Count() >= (pageNumber * pageSize) || !folderNode.HasMorePages);
        }

        private async Task<TNode> ReadFolderAsync(string folderId, string subrootId, TNode folderNode = default(TNode))
        {
            // A node with no more pages is returned unchanged without calling the source again.
            if (folderNode != null && !folderNode.HasMorePages)
            {
                return folderNode;
            }

            // A missing node is created here, but only the root is saved to the dictionary.
            folderNode = folderNode ?? CreateFolderNode(folderId, name: null, owner: null, lastModified: null, saveInstance: folderId == RootId);

            var result = await LoadFromSourceAsync(folderId, folderNode, subrootId).ConfigureAwait(false);

            foreach (var subfolder in result)
            {
                folderNode.TryAddSubfolder(subfolder);
            }

            return folderNode;
        }

        /// <summary>
        /// TryAdd keeps the first node stored for an id; a later duplicate is still returned but
        /// not cached.
        /// </summary>
        protected TNode CreateFolderNode(string id, string name, string owner, DateTime? lastModified, bool saveInstance = true)
        {
            var node = CreateNodeInstance(id, name, owner, lastModified);
            if (saveInstance)
            {
                _foldersById.TryAdd(id, node);
            }
            return node;
        }
    }
}
