/*
 * Decides which PST folders and items are migrated and derives each folder's type and names.
 * Folder and item checks first copy the library object or wrapper into a PstFolder or PstItem,
 * then test it against the static WantedFormItemTypes set, the configured exclusions and flags.
 * Folder typing starts at the root: a top-level folder is classified by matching its display name
 * against the configured special names, and each deeper folder takes a sub-type from its parent's
 * type. Names are built from the parent's FolderInfo plus the folder's display name, with separate
 * rules for comparison names and migration names. No mutable state is shared; only the logger and
 * the read-only type set are static.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Pst.Wrappers;

using Independentsoft.Pst;

namespace mireza.Migration.Pst
{
    /// <summary>
    ///   Holds logic that is useful for manipulating PST files.
    /// </summary>
    public class PstMigrationHelper
    {
        #region PERSONAL_FOLDER_NAME

        /// <summary>
        ///   The default personal folder name
        /// </summary>
        public const string PERSONAL_FOLDER_NAME = "Personal Folders";

        #endregion

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #region WantedFormItemTypes

        /// <summary>
        ///   Gets the wanted form item types.
        /// </summary>
        /// <value> The wanted form item types. </value>
        private static readonly HashSet<string> WantedFormItemTypes = new HashSet<string>(
            new[]
                { PST_ITEM_TYPE.POST, PST_ITEM_TYPE.NOTE, PST_ITEM_TYPE.CONTACT, PST_ITEM_TYPE.RECALL, PST_ITEM_TYPE.APPLICATION_ACTIVATION_REQUEST,
                  PST_ITEM_TYPE.APPLICATION_OBJECT_REQUEST, PST_ITEM_TYPE.MESSAGE_REPORT, PST_ITEM_TYPE.DELEGATE_REPLY, PST_ITEM_TYPE.DELEGATE_FORWARD,
                  PST_ITEM_TYPE.MEETING, PST_ITEM_TYPE.MEETING_CANCELED, PST_ITEM_TYPE.MEETING_REQ, PST_ITEM_TYPE.MEETING_RESP, PST_ITEM_TYPE.MEETING_RESP_N,
                  PST_ITEM_TYPE.MEETING_RESP_P, PST_ITEM_TYPE.MEETING_RESP_T, PST_ITEM_TYPE.MEETING_RESP_TN, PST_ITEM_TYPE.MEETING_RESP_TP, PST_ITEM_TYPE.TASK,
                  PST_ITEM_TYPE.TASK_REQ });

        #endregion

        /// <summary>
        ///   Evaluates the specified folder that is defined as valid.
        /// </summary>
        internal static bool IsWrapperFolderValid(Configuration configuration, IFolderWrapper folder)
        {
            // The wrapper is reduced to its display name and container class, so wrapped folders
            // go through the same rule as PstFolder values.
            return PstFolderIsValid(configuration, new PstFolder(folder.DisplayName, folder.ContainerClass));
        }

        /// <summary>
        ///   Evaluates the specified folder that is defined as valid.
        /// </summary>
        /// <param name="configuration">Configuration.</param>
        /// <param name="folder">PST Folder.</param>
        /// <returns><c>true</c> if the specified folder is valid; otherwise, <c>false</c>.</returns>
        public static bool PstFolderIsValid(Configuration configuration, PstFolder folder)
        {
            var file = folder;

            if (string.IsNullOrEmpty(file.Name))
            {
                _logger.Debug("[PstMigrationHelper::IsFolderValid] folder with empty name");
                return false;
            }

            // Folders must match a wanted type as a whole string, ignoring case; unlike
            // IsClassSupported, no dotted sub-class is accepted here.
            if (!WantedFormItemTypes.Any(w => String.Equals(w, file.Class, StringComparison.InvariantCultureIgnoreCase)))
            {
                // The placeholder text is used only in the log messages below.
                var className = String.IsNullOrEmpty(file.Class) ? "<Missing ContainerClass>" : file.Class;

                // The flag only rescues a missing class; a non-empty class that is not in the
                // wanted set is rejected whatever the configuration says.
                if (String.IsNullOrEmpty(file.Class) && configuration.PstIncludeFolderWithMissingContainerClass)
                {
                    _logger.Debug("[PstMigrationHelper::IsFolderValid] missing container class, PstIncludeFolderWithMissingContainerClass is true, include folder {Class}",
                                  className);

                    return true;
                }

                _logger.Debug("[PstMigrationHelper::IsFolderValid] skip non mail folder - {Class}", className);
                return false;
            }

            return true;
        }

        /// <summary>
        ///   This method is used to determine if the item is supported for migration.
        /// </summary>
        /// <param name="item">item.</param>
        /// <param name="configuration">Configuration.</param>
        /// <returns><c>true</c> if the specified item is valid; otherwise, <c>false</c>.</returns>
        public static bool ItemIsValid(Item item, Configuration configuration)
        {
            // The library item is reduced to message class and hidden and system flags before the
            // shared rule runs.
            return PstItemIsValid(new PstItem(item.MessageClass, item.IsHidden, item.IsSystem), configuration);
        }

        /// <summary>
        ///   This method is used to determine if the item is supported for migration.
        /// </summary>
        /// <param name="item">item.</param>
        /// <param name="configuration">Configuration.</param>
        /// <returns><c>true</c> if the specified item is valid; otherwise, <c>false</c>.</returns>
        public static bool PstItemIsValid(PstItem item, Configuration configuration)
        {
            // Checks run in order hidden, system, then class, and the first one that fails decides
            // which reason is logged.
            if (item.IsHidden)
            {
                _logger.Debug("[PstMigrationHelper::IsItemNodeValid] skip hidden item");
                return false;
            }

            if (item.IsSystem)
            {
                _logger.Debug("[PstMigrationHelper::IsItemNodeValid] skip system item");
                return false;
            }

            if (!IsClassSupported(item, configuration))
            {
                // The placeholder appears only for an empty class; an excluded or unmatched class
                // is logged by its real value.
                var itemClass = String.IsNullOrEmpty(item.Class) ? "<Missing ContainerClass>" : item.Class;
                _logger.Debug("[PstMigrationHelper::IsItemNodeValid] Item is not supported - {Class}", itemClass);
                return false;
            }

            return true;
        }

        private static bool IsClassSupported(PstItem item, Configuration config)
        {
            var foo = item;

            // A null or empty class is rejected before the exclusion list is consulted.
            if (string.IsNullOrEmpty(foo.Class))
            {
                return false;
            }

            // Exclusion is checked before the wanted set, so a configured exclusion wins even for
            // a wanted type.
            if (config.PstExcludedItemTypes.Contains(foo.Class))
            {
                return false;
            }

            // A class passes if it equals a wanted type or extends it with a dot, ignoring case;
            // for a wanted type T, "t" and "T.Custom" pass, while "TCustom" fails because the dot
            // is required.
            return WantedFormItemTypes.Any(type => string.Equals(type, foo.Class, StringComparison.InvariantCultureIgnoreCase) ||
                foo.Class.StartsWith(type + ".", StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Determines if folder.
        /// </summary>
        /// <param name="configuration">The Configuration.</param>
        /// <param name="folderName">The folder.</param>
        /// <param name="folderType">The folder type.</param>
        /// <param name="parentFolderType">The parent folder type.</param>
        /// <returns></returns>
        public static bool AllowFolderMigration(Configuration configuration, string folderName, PstFolderType folderType, PstFolderType parentFolderType)
        {
            // Validate we do not have a junk or rss folder
            if (folderType == PstFolderType.Junk || folderType == PstFolderType.Rss)
            {
                // Junk and RSS folders are refused outright, before any configured name rule is
                // applied.
                return false;
            }

            // Sub-types collapse onto their base location, so a folder nested under Inbox is
            // judged as Inbox; personal and unknown folders become Other.
            FolderLocation folderLocation = GetFolderLocationFromType(folderType);

            return FolderNameUtils.AllowFolderMigration(configuration, folderName, folderLocation);
        }

        private static bool IsStandardFolder(Configuration configuration, IFolderWrapper folder, PstFolderType parentFolderType)
        {
            // Only direct children of the root can be standard folders.
            if (parentFolderType != PstFolderType.Root)
            {
                return false;
            }

            // The type is worked out again from the display name, not taken from any stored folder
            // type.
            var folderType = GetTopLevelFolderType(configuration, folder);

            switch (folderType)
            {
            case PstFolderType.InboxMail:
            case PstFolderType.DeletedItems:
            case PstFolderType.SentItems:
            case PstFolderType.Draft:
                // Junk and RSS are not treated as standard here, so they still get a comparison
                // name.
                return true;
            }

            return false;
        }

        internal static string BuildSourceComparisonName(Configuration configuration, IFolderWrapper folder, string parentFolderName, PstFolderType parentFolderType)
        {
            if (IsStandardFolder(configuration, folder, parentFolderType))
            {
                // Standard folders compare by an empty name, whatever their display name is;
                // "Inbox" directly under the root gives "".
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(parentFolderName))
            {
                // Paths are joined with a backslash; parent "Projects" and folder "Alpha" give
                // "Projects\Alpha".
                return parentFolderName + "\\" + folder.DisplayName;
            }

            return folder.DisplayName;
        }

        /// <summary>
        ///   Provides the name of the folder for migration comparison.
        /// </summary>
        public static string GetFolderNameForSourceComparison(Configuration configuration, IFolderWrapper folder, FolderInfo parentFolderInfo)
        {
            // The comparison path is built from the parent's SourceName, while migration names use
            // the parent's Name.
            return BuildSourceComparisonName(configuration, folder, parentFolderInfo.SourceName, parentFolderInfo.Type);
        }

        /// <summary>
        ///   Gets the name of the root folder.
        /// </summary>
        public static string GetRootFolderName(Configuration configuration)
        {
            // Only these two naming modes put the archive label at the root; every other mode
            // leaves top-level paths unprefixed.
            if (configuration.PstArchiveNaming == PstArchiveNaming.SingleLabel || configuration.PstArchiveNaming == PstArchiveNaming.PstLabelAndFolderStructure)
            {
                return configuration.PstArchiveLabel;
            }

            return string.Empty;
        }

        /// <summary>
        ///   Provides the name of the folder for migration use.
        /// </summary>
        public static string GetFolderNameForMigraton(Configuration configuration, IFolderWrapper folder, FolderInfo parentFolderInfo)
        {
            var parentName = parentFolderInfo.Name;
            var parentFolderType = parentFolderInfo.Type;

            // The personal-folder prefix applies only to top-level folders whose name matches no
            // special folder, and only when PrefixPersonalFolders is set.
            if (parentFolderType == PstFolderType.Root && configuration.PrefixPersonalFolders)
            {
                if (GetTopLevelFolderType(configuration, folder) == PstFolderType.PersonalMail)
                {
                    if (String.IsNullOrEmpty(parentName))
                    {
                        // With no parent name, folder "Projects" becomes "Personal
                        // Folders\Projects".
                        parentName = PERSONAL_FOLDER_NAME;
                    }
                    else
                    {
                        // Parent "Archive" and folder "Projects" become "Archive - Personal
                        // Folders\Projects".
                        parentName = parentName + " - " + PERSONAL_FOLDER_NAME;
                    }
                }
            }

            if (!String.IsNullOrEmpty(parentName))
            {
                // Only the folder's own name is normalized; the parent name is used as given.
                return parentName + "\\" + NormalizeFolderName(folder);
            }

            return NormalizeFolderName(folder);
        }

        private static string NormalizeFolderName(IFolderWrapper folder)
        {
            // Slashes become dashes and backslashes are dropped, so a display name cannot add path
            // levels; "A/B\C" becomes "A-BC".
            return folder.DisplayName.Replace('/', '-').Replace("\\", String.Empty);
        }

        /// <summary>
        ///   Gets the name of the special folder.
        /// </summary>
        public static string GetSpecialFolderName(string defaultName, IList<string> names, PstSpecialFolderType folderType)
        {
            // The enum value is the index into the configured list: Inbox is 0 and Notes is 9.
            var idx = (int)folderType;

            // A list that is too short falls back to the default; with three entries, Deleted
            // (index 3) gets its default name.
            if (names.Count <= idx)
            {
                return defaultName;
            }

            // An entry at the index is returned as stored, even if it is empty.
            return names[idx];
        }

        /// <summary>
        ///   Gets the type of the folder.
        /// </summary>
        /// <param name="configuration">The Configuration.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="parentFolderType">Type of the parent folder.</param>
        /// <returns></returns>
        public static PstFolderType GetFolderType(Configuration configuration, IFolderWrapper folder, PstFolderType parentFolderType)
        {
            // Below the root, the type comes from the parent alone and the folder's name is not
            // examined.
            if (parentFolderType != PstFolderType.Root)
            {
                return GetChildFolderType(parentFolderType);
            }

            return GetTopLevelFolderType(configuration, folder);
        }

        /// <summary>
        ///   Gets the type of the top level folder.
        /// </summary>
        public static PstFolderType GetTopLevelFolderType(Configuration configuration, IFolderWrapper folder)
        {
            // Matching uses case-sensitive string equality, tried in the order Inbox, Sent,
            // Deleted, Drafts, Junk, RSS, and the first match wins.
            var inboxName = GetSpecialFolderName(UserExporterBase.DEFAULT_INBOX_NAME, configuration.PstSpecialFolderNames, PstSpecialFolderType.Inbox);
            if (folder.DisplayName.Equals(inboxName))
            {
                return PstFolderType.InboxMail;
            }

            var sendName = GetSpecialFolderName(UserExporterBase.DEFAULT_SENT_NAME, configuration.PstSpecialFolderNames, PstSpecialFolderType.Sent);
            if (folder.DisplayName.Equals(sendName))
            {
                return PstFolderType.SentItems;
            }

            var deletedName = GetSpecialFolderName(UserExporterBase.DEFAULT_DELETED_NAME, configuration.PstSpecialFolderNames, PstSpecialFolderType.Deleted);
            if (folder.DisplayName.Equals(deletedName))
            {
                return PstFolderType.DeletedItems;
            }

            var draftsName = GetSpecialFolderName(UserExporterBase.DEFAULT_DRAFTS_NAME, configuration.PstSpecialFolderNames, PstSpecialFolderType.Drafts);
            if (folder.DisplayName.Equals(draftsName))
            {
                return PstFolderType.Draft;
            }

            var junkName = GetSpecialFolderName(UserExporterBase.DEFAULT_JUNK_NAME, configuration.PstSpecialFolderNames, PstSpecialFolderType.Junk);
            if (folder.DisplayName.Equals(junkName))
            {
                return PstFolderType.Junk;
            }

            var rssName = GetSpecialFolderName(UserExporterBase.DEFAULT_RSS_NAME, configuration.PstSpecialFolderNames, PstSpecialFolderType.Rss);
            if (folder.DisplayName.Equals(rssName))
            {
                return PstFolderType.Rss;
            }

            // Any top-level name that matches no special folder is treated as personal mail.
            return PstFolderType.PersonalMail;
        }

        /// <summary>
        ///   Gets the type of the child folder.
        /// </summary>
        public static PstFolderType GetChildFolderType(PstFolderType parentFolderType)
        {
            // Each top-level type and its sub-type map to the same sub-type, so nesting depth does
            // not change the result.
            switch (parentFolderType)
            {
            case PstFolderType.InboxMail:
            case PstFolderType.InboxMailSub:
                return PstFolderType.InboxMailSub;
            case PstFolderType.SentItems:
            case PstFolderType.SentItemsSub:
                return PstFolderType.SentItemsSub;
            case PstFolderType.DeletedItems:
            case PstFolderType.DeletedItemsSub:
                return PstFolderType.DeletedItemsSub;
            case PstFolderType.PersonalMail:
            case PstFolderType.PersonalMailSub:
                return PstFolderType.PersonalMailSub;
            case PstFolderType.Draft:
                // Children of Draft stay Draft instead of getting a separate sub-type.
                return PstFolderType.Draft;
            default:
                // Children of Junk, RSS, Root or Unknown folders become Unknown.
                return PstFolderType.Unknown;
            }
        }

        /// <summary>
        /// Gets the FolderLocation from folder type.
        /// </summary>
        /// <returns></returns>
        public static FolderLocation GetFolderLocationFromType(PstFolderType folderType)
        {
            // Top-level types and their sub-types share one location; every type not listed below,
            // including personal mail, maps to Other.
            switch (folderType)
            {
            case PstFolderType.InboxMail:
            case PstFolderType.InboxMailSub:
                return FolderLocation.Inbox;
            case PstFolderType.SentItems:
            case PstFolderType.SentItemsSub:
                return FolderLocation.Sent;
            case PstFolderType.DeletedItems:
            case PstFolderType.DeletedItemsSub:
                return FolderLocation.Deleted;
            case PstFolderType.Draft:
                return FolderLocation.Drafts;
            default:
                return FolderLocation.Other;
            }
        }
    }
}
