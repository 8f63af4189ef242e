/*
 * Static helpers that decide whether a Drive item is orphaned, whether a destination needs orphan
 * handling, and what id and date the per-user orphaned folder gets.
 */
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using GData = mireza.Migration.Google.GData;

namespace mireza.Migration.Google.OrphanedDocuments
{
    public static class DocumentOrphanedUtils
    {
        public const string ORPHANED_FOLDER_ID = "orphaned_folder_id";
        public const string ORPHANED_FOLDER_NAME = "Orphaned Documents";
        /// <summary>Source location of the orphaned folder: the parent of orphaned items the user did not create.</summary>
        public const string OrphanedRootId = ORPHANED_FOLDER_ID;

        /// <summary>
        /// A document is orphaned when none of its parent ids is a key of treeFolderIds and the
        /// root folder id is not among its parents. Null parents count as orphaned. E.g. parents
        /// [x] with tree keys {y} give true, while parents [root] give false.
        /// </summary>
        public static bool CheckIsDocumentOrphaned(IDictionary<string, string> treeFolderIds, List<string> documentParentIds)
        {
            bool ret = false;
            bool found = false;

            if (documentParentIds != null && treeFolderIds != null)
            {
                foreach (string str in documentParentIds)
                {
                    if (treeFolderIds.ContainsKey(str))
                    {
                        found = true;
                        break;
                    }
                }
            }
            if (!found && !(documentParentIds?.Contains(GData.Constants.RootFolderId) ?? false))
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// True only for these four destinations.
        /// </summary>
        public static bool IsProcessOrphanedDocumentsRequired(MigrationPlatformImport destination)
        {
            return (destination == MigrationPlatformImport.Google_User_Content_Manager_Migration) ||
                   (destination == MigrationPlatformImport.GDrive_Migration) ||
                   (destination == MigrationPlatformImport.Google_Shared_Drive_Migration) ||
                   (destination == MigrationPlatformImport.Google_User_Content_Delegated_Takeout_Migration);
        }

        public static bool IsAuthenticatedUserAnOwner(IList<global::Google.Apis.Drive.v2.Data.User> owners)
        {
            // Null owners, or owners whose IsAuthenticatedUser is null, count as not owned.
            return owners?.Any(u => u.IsAuthenticatedUser ?? false) ?? false;
        }

        public static string BuildOrphanedFolderId(string userId)
        {
            // E.g. user u1 gives "orphaned_folder_id_u1".
            return ORPHANED_FOLDER_ID + "_" + userId;
        }

        public static DateTime GetOrphanedCreatedDate()
        {
            // Returns the same fixed UTC time on every call.
            return new DateTime(2022, 1, 1, 1, 1, 1, DateTimeKind.Utc);
        }
    }
}
