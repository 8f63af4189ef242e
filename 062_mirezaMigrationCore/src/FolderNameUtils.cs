/*
 * Converts mail folder names into the internal form the migration uses, and decides from
 * configuration whether a folder is migrated. A folder's location (Inbox, Sent, Drafts, Deleted or
 * Other) is resolved from a mail's flags, from a folder type, or from an IMAP name matched against
 * the account's special-folder map. GetFolderName then prefixes folders in special locations with
 * a bracketed marker. AllowFolderMigration builds that same prefixed name and checks it against
 * the excluded and included folder lists, so those lists must hold names in the prefixed form.
 */
using mireza.Migration.Core.Enums;
using NLog;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public static class FolderNameUtils
    {
        /// <summary>
        /// Markers placed in front of folder names in special locations; a configured folder list
        /// must contain these exact forms to match such folders.
        /// </summary>
        public const string FolderNameInbox = "[!Inbox]";
        public const string FolderNameSent = "[!Sent]";
        public const string FolderNameDrafts = "[!Drafts]";
        public const string FolderNameDeleted = "[!Deleted]";

        private static readonly Logger _logger = LogManager.GetLogger("FolderNameUtils");

        public static string GetFolderName(string folderName, FolderLocation folderLocation = FolderLocation.Other)
        {
            // The subfolder name is appended directly with no separator: ("Work", Sent) gives
            // "[!Sent]Work" and (null or "", Inbox) gives "[!Inbox]". Other returns the name
            // unchanged, or an empty string for null, so the result is never null.
            switch (folderLocation)
            {
                case FolderLocation.Inbox:
                    if (!string.IsNullOrEmpty(folderName))
                    {
                        return FolderNameInbox + folderName;
                    }
                    return FolderNameInbox;

                case FolderLocation.Sent:
                    if (!string.IsNullOrEmpty(folderName))
                    {
                        return FolderNameSent + folderName;
                    }
                    return FolderNameSent;

                case FolderLocation.Drafts:
                    if (!string.IsNullOrEmpty(folderName))
                    {
                        return FolderNameDrafts + folderName;
                    }
                    return FolderNameDrafts;

                case FolderLocation.Deleted:
                    if (!string.IsNullOrEmpty(folderName))
                    {
                        return FolderNameDeleted + folderName;
                    }
                    return FolderNameDeleted;

                default:
                    return folderName ?? string.Empty;
            }
        }

        public static string GetFolderNameFromInternalEmail(IInternalMailMessage mail)
        {
            // Flags are tested in this fixed order, so a mail flagged both inbox and draft counts
            // as Inbox, and one flagged both draft and sent counts as Drafts. A mail with no flag
            // keeps its plain folder name.
            if (mail.IsInbox)
            {
                return GetFolderName(mail.FolderName, FolderLocation.Inbox);
            }
            else if (mail.IsDraft)
            {
                return GetFolderName(mail.FolderName, FolderLocation.Drafts);
            }
            else if (mail.IsSent)
            {
                return GetFolderName(mail.FolderName, FolderLocation.Sent);
            }
            else if (mail.IsTrash)
            {
                return GetFolderName(mail.FolderName, FolderLocation.Deleted);
            }

            return GetFolderName(mail.FolderName, FolderLocation.Other);
        }

        public static bool AllowFolderMigration(Configuration configuration, string folderName, FolderLocation folderLocation = FolderLocation.Other)
        {
            bool allowed = AllowInternalFolderMigration(configuration, folderName, folderLocation);
            if (!allowed)
            {
                // Logs the name as passed in, before any prefix is added, with "Unknown" standing
                // in for an empty name.
                _logger.Debug("Skipping Folder {0} {1}", string.IsNullOrEmpty(folderName) ? "Unknown" : folderName, folderLocation.ToString("F"));
            }
            return allowed;
        }

        private static bool AllowInternalFolderMigration(Configuration configuration, string folderName, FolderLocation folderLocation = FolderLocation.Other)
        {
            // The checks below compare against the prefixed name, e.g. "[!Inbox]Work", not the raw
            // one.
            folderName = GetFolderName(folderName, folderLocation);

            // An excluded folder is skipped whatever MigrationFolders says, even under All.
            if (folderName != null && configuration.ExcludedFolders.Contains(folderName))
            {
                return false;
            }

            switch (configuration.MigrationFolders)
            {
                case MigrationFolders.All:
                    return true;

                case MigrationFolders.SpecifiedOnly:
                    return configuration.IncludedFolders.Contains(folderName);

                // From here on, the modes look only at the location, so a subfolder under Inbox is
                // treated exactly like Inbox itself.
                case MigrationFolders.NoInbox:
                    return folderLocation != FolderLocation.Inbox;

                case MigrationFolders.NoSent:
                    return !(folderLocation == FolderLocation.Sent);

                case MigrationFolders.NoInboxAndSent:
                    return folderLocation != FolderLocation.Inbox && !(folderLocation == FolderLocation.Sent);

                case MigrationFolders.InboxAndSent:
                    return folderLocation == FolderLocation.Inbox || folderLocation == FolderLocation.Sent;

                case MigrationFolders.InboxOnly:
                    return folderLocation == FolderLocation.Inbox;

                case MigrationFolders.SentOnly:
                    return folderLocation == FolderLocation.Sent;

                case MigrationFolders.NoDeleted:
                    return !(folderLocation == FolderLocation.Deleted);

                // A mode not listed here blocks every folder.
                default:
                    return false;
            }
        }

        /// <summary>
        /// This function takes a well know exchange folder type and ensures the return value is the appropriate FolderLocation
        /// </summary>
        public static FolderLocation GetFolderLocationFromBasicFolderType(BasicFolderType folderType)
        {
            // Sub-types map to the same location as their parent type; any type not listed here
            // becomes Other.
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
        /// Given a folder Name and map of imap folder types to imap folder names determine the folder location value.
        /// </summary>
        public static FolderLocation GetFolderLocationFromImapName(Dictionary<ImapSpecialFolderType, string> folderTypeMappings, ref string folderName)
        {
            // On a match, folderName is rewritten to the part below the special folder, ready to
            // pass to GetFolderName together with the returned location.
            return GetFolderLocationFromImapNameInternal(folderTypeMappings, ref folderName);
        }

        private static FolderLocation GetFolderLocationFromImapNameInternal(Dictionary<ImapSpecialFolderType, string> folderTypeMappings, ref string folderName)
        {
            // An empty name returns Other before the mappings are read.
            if (string.IsNullOrEmpty(folderName))
            {
                return FolderLocation.Other;
            }

            string topLevelFolder = folderName;
            // Only the segment before the first separator is compared, so a special folder nested
            // under another folder stays Other and keeps its name.
            int separatorIndex = folderName.IndexOf(Constants.FolderSeparator, StringComparison.OrdinalIgnoreCase);
            if (separatorIndex > -1)
            {
                topLevelFolder = folderName.Substring(0, separatorIndex);
            }

            FolderLocation location = FolderLocation.Other;

            // The dictionary indexer throws if a special type it reaches is missing from the
            // mappings; string.Equals here is ordinal and case-sensitive.
            if (topLevelFolder.Equals(folderTypeMappings[ImapSpecialFolderType.Inbox]))
            {
                location = FolderLocation.Inbox;
            }
            else if (topLevelFolder.Equals(folderTypeMappings[ImapSpecialFolderType.SentItems]))
            {
                location = FolderLocation.Sent;
            }
            else if (topLevelFolder.Equals(folderTypeMappings[ImapSpecialFolderType.Drafts]))
            {
                location = FolderLocation.Drafts;
            }
            else if (topLevelFolder.Equals(folderTypeMappings[ImapSpecialFolderType.Deleted]))
            {
                location = FolderLocation.Deleted;
            }

            // Example: with the Inbox mapped to "INBOX", the name "INBOX" alone becomes empty,
            // which GetFolderName later turns into "[!Inbox]". A longer name loses its top segment
            // and the one character at the separator index.
            if (location != FolderLocation.Other)
            {
                // Strip the special folder prefix from the folder name
                folderName = separatorIndex < 0 ? string.Empty : folderName.Substring(separatorIndex + 1);
            }

            return location;
        }
    }
}
