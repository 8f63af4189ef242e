/*
 * Builds a Gmail search query string from the migration configuration. A non-empty user-defined
 * filter is returned unchanged. Otherwise the query is built from the configured date range, an OR
 * group of included labels and a list of negated excluded labels. The chosen folder mode decides
 * which labels go in each list.
 */
using Chilkat;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace mireza.Migration.Google
{
    /// <summary>
    /// Helper class to translate migration settings to Gmail Query Strings
    /// https://support.google.com/mail/answer/7190?hl=en
    /// </summary>
    public static class GmailQueryHelper
    {
        private static Logger logger = LogManager.GetLogger("Gmail");

        /// <summary>
        /// Returns either the user's filter verbatim or a query of the form "after:… before:…
        /// (label:a OR label:b) -label:c -label:d".
        /// </summary>
        public static string GetQuery(Core.Configuration configuration, bool chatsOnly)
        {

            // Explicit API is defined, just use that one
            if (!String.IsNullOrEmpty(configuration.GoogleExportGmailApiFilter))
            {
                logger.Debug("Using user defined filter: " + configuration.GoogleExportGmailApiFilter);
                // The configured date range and folder settings are ignored in this case.
                return configuration.GoogleExportGmailApiFilter;
            }

            var includedLabels = new List<string>();
            var excludedLabels = new List<string>();

            // In chats-only mode the folder mode and ExcludedFolders are never consulted, so the
            // query holds the date range and only "label:chats".
            if (chatsOnly)
            {
                includedLabels.Add("chats");
            }
            else
            {
                // Ignore Chats unless they are specifically requested
                excludedLabels.Add("chats");

                switch (configuration.MigrationFolders)
                {
                    case Core.MigrationFolders.OnlyIncludedFolders:
                        // Folder names are turned into label tokens by replacing spaces and
                        // slashes with hyphens and lowercasing, so "Work/Project A" becomes
                        // "work-project-a"; null or empty entries are dropped.
                        includedLabels.AddRange(configuration.IncludedFolders.Where(f => !String.IsNullOrEmpty(f)).Select(
                            e => e.Replace(' ', '-').Replace('/', '-').ToLowerInvariant()));
                        break;
                    case Core.MigrationFolders.ExcludeSentFolders:
                        excludedLabels.Add("sent");
                        break;
                    case Core.MigrationFolders.ExcludeInboxFolders:
                        excludedLabels.Add("inbox");
                        break;
                    case Core.MigrationFolders.ExcludeSentAndInboxFolders:
                        excludedLabels.AddRange(new[] { "sent", "inbox" });
                        break;
                    case Core.MigrationFolders.OnlySentAndInboxFolders:
                        includedLabels.AddRange(new[] { "sent", "inbox" });
                        break;
                    case Core.MigrationFolders.OnlySentFolders:
                        includedLabels.Add("sent");
                        break;
                    case Core.MigrationFolders.OnlyInboxFolders:
                        includedLabels.Add("inbox");
                        break;
                    case Core.MigrationFolders.OnlyIgnoreChatsFolders:
                        excludedLabels.Add("chats");
                        break;
                    case Core.MigrationFolders.AllFolders:

                        break;

                }
                // User-listed excluded folders are added on top of whatever the folder mode
                // excluded, using the same name normalisation.
                excludedLabels.AddRange(configuration.ExcludedFolders.Where(f => !String.IsNullOrEmpty(f)).Select(
                    f => f.Replace(' ', '-').Replace('/', '-').ToLowerInvariant()));

            }

            StringBuilder builder = new StringBuilder();

            //after: before: for Gmail -
            // https://support.google.com/mail/answer/7190?hl=en

            // Gmail: after: Is exclusive
            builder.Append("after:" + configuration.EmailFromDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) +
                                " before:" + configuration.EmailToDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) +
                                " ");

            // With included labels sent and inbox this yields "label:sent OR label:inbox", which
            // is then wrapped in parentheses; an empty list adds no group.
            string included = string.Join(" OR ", includedLabels.Select(l => "label:" + l));

            if (!String.IsNullOrEmpty(included))
            {
                builder.Append(" (" + included + ") ");
            }

            // Each excluded label gets a leading minus, for example "-label:chats -label:sent".
            var excluded = string.Join(" ", excludedLabels.Select(l => "-label:" + l));

            if (!String.IsNullOrEmpty(excluded))
            {
                builder.Append(excluded);
            }

            var query = builder.ToString();
            logger.Debug("Calculated User Query: " + query);

            return query;

        }
    }
}
