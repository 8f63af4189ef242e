/*
 * Static helpers for GroupWise folders: mapping a folder type to a FolderLocation and walking a
 * folder's ancestor chain.
 */
using mireza.Migration.Core.Enums;
using Interop.GroupwareTypeLibrary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.GroupWise
{
    class GroupWiseFolderUtil
    {
        /// <summary>
        /// Only mailbox and trash have their own location; every other type maps to ARCHIVE.
        /// </summary>
        public static FolderLocation GetFolderLocationFromType(FolderTypeConstants folderType)
        {
            switch (folderType)
            {
                case FolderTypeConstants.gwFolderTypePredefinedMailbox:
                    return FolderLocation.MAILBOX;
                case FolderTypeConstants.gwFolderTypePredefinedTrash:
                    return FolderLocation.TRASH;
            }

            return FolderLocation.ARCHIVE;
        }

        /// <summary>
        /// Invokes the callback on each ancestor from the direct parent upward until ParentFolder
        /// is null; any exception ends the walk silently.
        /// </summary>
        public static void CollectParentFolderNames(Folder6 folder, Action<Folder6> processFolderAction)
        {
            var containingFolders = new List<Folder6>();
            try
            {
                containingFolders.Add((Folder6)((DIGWFolder6)folder).ParentFolder);
                while (containingFolders.Last() != null)
                {
                    processFolderAction.Invoke(containingFolders.Last());
                    containingFolders.Add((Folder6)((DIGWFolder6)containingFolders.Last()).ParentFolder);
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // All collected parents are released here, so callbacks must not keep the folders
                // they receive.
                for (var i = 0; i < containingFolders.Count; i++)
                {
                    ComObjectReleaseUtil.Release(containingFolders[i]);
                }
            }
        }
    }
}
