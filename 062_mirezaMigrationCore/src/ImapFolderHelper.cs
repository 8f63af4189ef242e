/*
 * Decides whether an IMAP folder may be migrated. AllowFolderMigration keeps the server name and
 * lets FolderNameUtils work out the folder location, which may rewrite the name through its ref
 * parameter. It rejects the folder when the unmodified name matches a wildcard exclusion.
 * Otherwise FolderNameUtils.AllowFolderMigration makes the decision using the rewritten name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using mireza.Common;
using mireza.Migration.Core.Enums;
using NLog;

namespace mireza.Migration.Core
{
    public static class ImapFolderHelper
    {
        private static readonly Logger Log = NLog.LogManager.GetLogger("ImapFolderHelper");

        public static bool AllowFolderMigration(Configuration configuration, string folderName, Dictionary<ImapSpecialFolderType, string> folderMappings)
        {
            string notModifiedFolderName = folderName;
            FolderLocation folderLocation = FolderNameUtils.GetFolderLocationFromImapName(folderMappings, ref folderName);

            if (ExcludedFolders(configuration.ExcludedFolders, notModifiedFolderName))
            {
                Log.Debug("Skipping excluded folder {FolderName}, FolderLocation {Location}", string.IsNullOrEmpty(notModifiedFolderName) ? "unknown" : notModifiedFolderName, folderLocation.ToString("F"));
                return false;
            }

            return FolderNameUtils.AllowFolderMigration(configuration, folderName, folderLocation);
        }

        /// <summary>
        /// Only entries ending in ... are tested here, each as a WildcardRegex pattern against the
        /// name. Plain entries are ignored by this check, and an empty exclusion list gives false.
        /// </summary>
        private static bool ExcludedFolders(List<string> excludeFolders, string folderName)
        {
            IEnumerable<string> wildcardedFolders = excludeFolders.Where(name => name.EndsWith("..."));

            foreach (string possibleMatch in wildcardedFolders)
            {
                WildcardRegex regex = new WildcardRegex(possibleMatch, RegexOptions.None);

                if (regex.IsMatch(folderName))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
