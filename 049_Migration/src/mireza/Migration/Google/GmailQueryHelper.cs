/*
 * Builds the Gmail search string used to select messages for export, and decides whether spam and
 * trash are requested as well. A configured filter overrides everything. Otherwise the query is a
 * date range, followed by an OR group of included labels and then one negated clause for each
 * excluded label. The chosen processing mode and MigrationFolders setting decide the contents of
 * both lists, and folder names are normalised to label form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Google
{
    public static class GmailQueryHelper
    {
        static Logger _log = NLog.LogManager.GetLogger("GmailQueryHelper");

        /// <summary>
        /// Example: in Mail mode with MigrationFolders.All and no excluded folders, the result is
        /// "after:&lt;from&gt;  before:&lt;to&gt;  -label:^UNREAD -label:^InboxArchive", with both
        /// dates in yyyy/MM/dd form.
        /// </summary>
        public static string GetQuery(Configuration configuration, MailProcessingMode mode)
        {
            // A non-empty configured filter is returned verbatim; mode, dates and folder settings
            // are then ignored.
            if (!string.IsNullOrEmpty(configuration.GoogleExportGmailApiFilter ))
            {
                _log.Debug("configuration.GoogleExportGmailApiFilter: {0}", configuration.GoogleExportGmailApiFilter);
                return configuration.GoogleExportGmailApiFilter;
            }
            var includeFolders = new List<string>();
            // Every generated query excludes the ^UNREAD label.
            var excludeFolders = new List<string>() { "^UNREAD" };

            // Archive mode includes only ^InboxArchive and skips both the MigrationFolders switch
            // and the configured excluded folders.
            if (mode == MailProcessingMode.Archive)
            {
                includeFolders.Add("^InboxArchive");
            }
            else
            {
                excludeFolders.Add("^InboxArchive");

                // Only SpecifiedOnly uses the configured included folders. A value that matches no
                // case leaves both lists unchanged.
                switch (configuration.MigrationFolders)
                {
                    case MigrationFolders.SpecifiedOnly:
                        includeFolders.AddRange(
                            configuration.IncludedFolders.Where(s => !string.IsNullOrEmpty(s)).Select(GetLabelName));
                        break;
                    case MigrationFolders.SpamOnly:
                        excludeFolders.Add("^SPAM");
                        break;
                    case MigrationFolders.TrashOnly:
                        excludeFolders.Add("^TRASH");
                        break;
                    case MigrationFolders.SpamAndTrash:
                        excludeFolders.AddRange(new[] { "^SPAM", "^TRASH" });
                        break;
                    case MigrationFolders.IncludeSpamAndTrash:
                        includeFolders.AddRange(new[] { "^SPAM", "^TRASH" });
                        break;
                    case MigrationFolders.IncludeSpam:
                        includeFolders.Add("^SPAM");
                        break;
                    case MigrationFolders.IncludeTrash:
                        includeFolders.Add("^TRASH");
                        break;
                    case MigrationFolders.ExcludeChat:
                        excludeFolders.Add("^CHAT");
                        break;
                    case MigrationFolders.All:
                        break;
                }

                // Configured excluded folders apply in every non-Archive mode, SpecifiedOnly
                // included, and are normalised like included ones.
                excludeFolders.AddRange(configuration.ExcludedFolders.Where(s => !string.IsNullOrEmpty(s)).Select(GetLabelName));
            }

            StringBuilder result = new StringBuilder();

            // Mail mode uses the email date range; every other mode, Archive included, uses the
            // chat message range. Dates use invariant yyyy/MM/dd.
            if (mode == MailProcessingMode.Mail)
            {
                result.Append("after:" + configuration.EmailFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "  before:" + configuration.EmailToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " ");
            }
            else
            {
                result.Append("after:" + configuration.ChatMessagesFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "  before:" + configuration.ChatMessagesToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + " ");
            }


            // For example, included folders "Work/Projects" and "Home" become "
            // (label:work-projects OR label:home) "; an empty list joins to "" and is skipped.
            var includeString = string.Join(" OR ", includeFolders.Select(s => "label:" + s));
            if (!string.IsNullOrEmpty(includeString))
            {
                result.Append(" (" + includeString + ") ");
            }

            // In generated queries the exclude list always holds ^UNREAD, so this clause is never
            // empty.
            var excludeString = string.Join(" ", excludeFolders.Select(s => "-label:" + s));
            if (!string.IsNullOrEmpty(excludeString))
            {
                result.Append(excludeString);
            }
            
            var gMailFilter = result.ToString();
            _log.Debug( "gMailQueryString: {0}", gMailFilter);
            
            return gMailFilter;
        }

        /// <summary>
        /// True only for SpamAndTrash, SpamOnly, TrashOnly and All; every other value, including
        /// the Include variants, gives false.
        /// </summary>
        public static bool GetIncludeSpamTrashParameter(MigrationFolders migrationFolders)
        {
            switch (migrationFolders)
            {
                case MigrationFolders.SpamAndTrash:
                case MigrationFolders.SpamOnly:
                case MigrationFolders.TrashOnly:
                case MigrationFolders.All:
                    {
                        return true;
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Replaces spaces and slashes with hyphens and lowercases the result, so "Client
        /// Files/Archive" becomes "client-files-archive". Callers filter out null and empty names
        /// first.
        /// </summary>
        static string GetLabelName(string gMailFolder)
        {
            return gMailFolder.Replace(' ', '-').Replace('/', '-').ToLowerInvariant();
        }
    }
}
