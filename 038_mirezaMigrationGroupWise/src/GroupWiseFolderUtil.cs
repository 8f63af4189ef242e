/*
 * Helpers for GroupWise folders: one maps a folder type to a migration folder location, and the
 * other walks a folder's parent chain, passing each ancestor to a callback and releasing every COM
 * object it collected.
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
        /// Only the mailbox folder maps to Inbox; every other type, root included, maps to Other.
        /// </summary>
        public static FolderLocation GetFolderLocationFromType(FolderTypeConstants folderType)
        {
            switch (folderType)
            {
                case FolderTypeConstants.MAILBOX_FOLDER: return FolderLocation.Inbox;
                // There is no cabinet location, so the root folder, like the cabinet, maps to Other.
                case FolderTypeConstants.ROOT_FOLDER: return FolderLocation.Other;
            }
            return FolderLocation.Other;
        }

        /// <summary>
        /// Walks parents nearest first until one is null; any exception, including one thrown by
        /// the callback, silently ends the walk. The finally releases every collected parent.
        /// </summary>
        public static void CollectParentFolderNames(Folder6 folder, Action<Folder6> processFolderAction)
        {
            var listFolder = new List<Folder6>();
            try
            {
                listFolder.Add((Folder6)folder.ParentFolder);

                while (listFolder.Last() != null)
                {
                    processFolderAction(listFolder.Last());
                    listFolder.Add((Folder6)listFolder.Last().ParentFolder);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                for (int i = 0; i < listFolder.Count; i++)
                {
                    ComObjectReleaseUtil.Release(listFolder[i]);
                }
            }
        }
    }
}
