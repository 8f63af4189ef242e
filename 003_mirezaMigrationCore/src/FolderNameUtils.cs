/*
 * Converts between mail folder names and a FolderLocation category, and decides whether a folder
 * is migrated. GetFolderName builds names of the form prefix-name, such as Inbox-Work, from a
 * location. The IMAP lookup splits a name at its first hyphen and, when the part before it matches
 * a special-folder mapping, strips that part through the ref argument. AllowFolderMigration
 * normalizes the name in the same way before testing it against the configured exclusions and the
 * MigrationFolders mode, so configured folder lists must use the normalized names.
 */
namespace mireza.Migration.Core
{
    using System.Collections.Generic;
    using System.Linq;

    using mireza.Migration.Core.Enums;

    using NLog;

    /// <summary>
    /// Provides methods to standardize folder names
    /// </summary>
    public static class FolderNameUtils
    {
        public const string FolderNameInbox = "[!Inbox]";

        public const string FolderNameSent = "[!Sent]";

        public const string FolderNameDrafts = "[!Drafts]";

        public const string FolderNameDeleted = "[!Deleted]";

        private static readonly Logger Logger = LogManager.GetLogger(LogCategories.Common);

        /// <summary>
        /// Special locations get a fixed prefix, with the name appended after a hyphen; an empty or
        /// null name yields the bare prefix. Example: ("Work", Sent) gives SentItems-Work, (null,
        /// Inbox) gives Inbox, and (null, Other) gives an empty string, so the result is never
        /// null.
        /// </summary>
        public static string GetFolderName(string folderName, FolderLocation folderLocation = FolderLocation.Other)
        {
            switch (folderLocation)
            {
                case FolderLocation.Inbox:
                    return "Inbox" + (string.IsNullOrEmpty(folderName) ? string.Empty : $"-{folderName}");

                case FolderLocation.Sent:
                    return "SentItems" + (string.IsNullOrEmpty(folderName) ? string.Empty : $"-{folderName}");
                   
                case FolderLocation.Drafts:
                    return "Drafts" + (string.IsNullOrEmpty(folderName) ? string.Empty : $"-{folderName}");

                case FolderLocation.Deleted:
                    return "DeletedItems" + (string.IsNullOrEmpty(folderName) ? string.Empty : $"-{folderName}");

                default:
                    return folderName ?? string.Empty;
            }
        }

        /// <summary>
        /// Flags are tested in the order inbox, draft, sent, trash, and the first one set wins, so
        /// a message flagged both draft and sent is filed under Drafts.
        /// </summary>
        public static string GetFolderNameFromInternalEmail(InternalMailMessage mail)
        {
            if (mail.IsInbox)
            {
                return FolderNameUtils.GetFolderName(mail.FolderName, FolderLocation.Inbox);
            }

            if (mail.IsDraft)
            {
                return FolderNameUtils.GetFolderName(mail.FolderName, FolderLocation.Drafts);
            }

            if (mail.IsSent)
            {
                return FolderNameUtils.GetFolderName(mail.FolderName, FolderLocation.Sent);
            }

            if (mail.IsTrash)
            {
                return FolderNameUtils.GetFolderName(mail.FolderName, FolderLocation.Deleted);
            }

            return FolderNameUtils.GetFolderName(mail.FolderName, FolderLocation.Other);
        }  

        public static bool AllowFolderMigration(Configuration configuration, string folderName, FolderLocation folderLocation = FolderLocation.Other)
        {
            var value = AllowFolderMigrationInternal(configuration, folderName, folderLocation);
            
            if (!value)
            {
                // Only skipped folders are logged; an empty name shows as (Default) and the
                // location as its enum name.
                Logger.Debug("Skipping folder {0}; folder location: {1}", string.IsNullOrEmpty(folderName) ? "(Default)" : folderName, folderLocation.ToString("G"));
            }

            return value;
        }

        /// <summary>
        /// Cleansed user folders that don't need to be migrated/scanned
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="folderName"></param>
        /// <param name="folderLocation"></param>
        /// <returns></returns>
        private static bool AllowFolderMigrationInternal(Configuration configuration, string folderName, FolderLocation folderLocation = FolderLocation.Other)
        {
            // Lists are compared with the composed name, so excluding the whole Sent folder means
            // listing SentItems, and a subfolder Archive of Inbox is matched as Inbox-Archive.
            folderName = FolderNameUtils.GetFolderName(folderName, folderLocation);

            // if in excluded folders list, ignore 
            if (folderName != null && configuration.ExcludedFolders.Contains(folderName))
            {
                // Exclusion is checked before the mode, so it overrides every MigrationFolders
                // value, including All.
                return false;
            }

            switch (configuration.MigrationFolders)
            {
               case MigrationFolders.All:
                    return true;

               case MigrationFolders.SpecifiedOnly:
                    // Only this mode reads the name; the other modes below decide by location
                    // alone.
                    return configuration.IncludedFolders.Contains(folderName);

               case MigrationFolders.NoInbox:
                    return folderLocation != FolderLocation.Inbox;

               case MigrationFolders.NoSent:
                    return folderLocation != FolderLocation.Sent;

               case MigrationFolders.NoInboxAndSent:
                    return folderLocation != FolderLocation.Inbox && folderLocation != FolderLocation.Sent;

               case MigrationFolders.InboxAndSent:
                    return folderLocation == FolderLocation.Inbox || folderLocation == FolderLocation.Sent;

               case MigrationFolders.InboxOnly:
                    return folderLocation == FolderLocation.Inbox;

               case MigrationFolders.SentOnly:
                    return folderLocation == FolderLocation.Sent;

               case MigrationFolders.NoDeleted:
                    return folderLocation != FolderLocation.Deleted;

               // An unrecognized mode skips every folder.
               default:
                    return false;
            }
        }

        /// <summary>
        /// Get Folder location from BasicFolderType
        /// </summary>
        /// <param name="folderType">BasicFolderType</param>
        /// <returns>FolderLocation</returns>
        public static FolderLocation GetFolderLocationFromBasicFolderType(BasicFolderType folderType)
        {
            // Top-level and sub variants of Inbox, Sent and Deleted map to the same location;
            // Drafts is listed without a sub variant, and every other type becomes Other.
            switch (folderType)
            {
                case BasicFolderType.InboxMail:
                case BasicFolderType.InboxMailSub:
                    return FolderLocation.Inbox;

                case BasicFolderType.SentItems:
                case BasicFolderType.SentItemsSub:
                    return FolderLocation.Sent;

                case BasicFolderType.Drafts:
                    return FolderLocation.Drafts;

                case BasicFolderType.Deleted:
                case BasicFolderType.DeletedSub:
                    return FolderLocation.Deleted;

                default:
                    return FolderLocation.Other;
            }
        }

        /// <summary>
        /// Gets the FolderLocation if the folderName specified is any kind of Inbox, Sent, Draft, or Deleted folder and also removes
        /// the prefix from the folderName.
        /// </summary>
        /// <param name="folderTypeMappings">Dictionary from the connector with the mappings of Inbox, Sent, Drafts and Deleted</param>
        /// <param name="folderName">Folder name to match</param>
        /// <returns>Location or Other is not found</returns>
        public static FolderLocation GetFolderLocationFromImapName(Dictionary<ImapSpecialFolderType, string> folderTypeMappings, ref string folderName)
        {
            // The caller's folderName may be rewritten, as the internal method describes.
            return GetFolderLocationInternal(folderTypeMappings, ref folderName);
        }

        /// <summary>
        /// Get Folder Location From Imap Folder
        /// </summary>
        /// <param name="folderTypeMappings">Dictionary from the connector with the mappings of Inbox, Sent, Drafts and Deleted</param>
        /// <param name="folderName">Full Folder Name</param>
        /// <returns>The folder location</returns>
        private static FolderLocation GetFolderLocationInternal(Dictionary<ImapSpecialFolderType, string> folderTypeMappings, ref string folderName)
        {
            // Null or empty input returns Other and leaves the reference unchanged.
            if (string.IsNullOrEmpty(folderName))
            {
                return FolderLocation.Other;
            }

            string baseFolderName = folderName;
            // Only the first hyphen splits the name, so Inbox-A-B has the base Inbox and the
            // remainder A-B.
            int indexOfDelimiter = folderName.IndexOf("-", System.StringComparison.OrdinalIgnoreCase);

            if (indexOfDelimiter > -1)
            {
                baseFolderName = folderName.Substring(0, indexOfDelimiter);
            }

            FolderLocation foldLocation = FolderLocation.Other;

            // Each mapping is read through the indexer, so a dictionary missing one of the four
            // keys throws KeyNotFoundException once the comparisons reach that key; Equals here is
            // ordinal and case-sensitive, and the first matching kind wins.
            if (baseFolderName.Equals(folderTypeMappings[ImapSpecialFolderType.Inbox]))
            {
                foldLocation = FolderLocation.Inbox;
            }
            else if (baseFolderName.Equals(folderTypeMappings[ImapSpecialFolderType.SentItems]))
            {
                foldLocation = FolderLocation.Sent;
            }
            else if (baseFolderName.Equals(folderTypeMappings[ImapSpecialFolderType.Drafts]))
            {
                foldLocation = FolderLocation.Drafts;
            }
            else if (baseFolderName.Equals(folderTypeMappings[ImapSpecialFolderType.Deleted]))
            {
                foldLocation = FolderLocation.Deleted;
            }

            if (foldLocation != FolderLocation.Other)
            {
                // Matched names lose their prefix: with Inbox mapped to INBOX, INBOX-Projects
                // becomes Projects and INBOX becomes empty; unmatched names stay as given.
                folderName = indexOfDelimiter < 0 ? string.Empty : folderName.Substring(indexOfDelimiter + 1);
            }

            return foldLocation;
        }
    }
}
