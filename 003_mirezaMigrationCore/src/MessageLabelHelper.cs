using System;
using System.Collections.Generic;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Helper for working with message labels
    /// </summary>
    public static class MessageLabelHelper
    {
        private static readonly NLog.Logger logger=NLog.LogManager.GetLogger("Message Labels");

        /// <summary>
        /// Returns a replaced top level folder from {1} with actual data
        /// </summary>
        public static string GetReplacedTopLevelFolder(Configuration configuration, UserConfiguration user)
        {
            logger.Trace("GetReplacedTopLevelFolder");
            return Replace(configuration, user, configuration.SharePointTopLevelFolder);
        }

        /// <summary>
        /// Returns the oversized attachments folder from {1} with actual data
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string GetReplacedOversizedAttachmentsFolder(Configuration configuration, UserConfiguration user)
        {
            logger.Trace("GetReplacedOversizedAttachmentsFolder");

            return Replace(configuration, user, configuration.OversizedAttachmentsFolder);
        }

        /// <summary>
        /// Returns the archive folder structure string from {1} with actual data
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string GetReplacedArchiveFolderStructureName(Configuration configuration, UserConfiguration user)
        {
            logger.Trace("GetReplacedArchiveFolderStructureName");
            return Replace(configuration, user, configuration.ArchiveFolderStructureName);
        }

        /// <summary>
        /// Returns a list of message labels whose values have been replaced with actual user and migration username/password/server info
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetReplacedMessageLabels(Configuration configuration, UserConfiguration user)
        {
            logger.Trace("GetReplacedMessageLabels");
            if (configuration == null || string.IsNullOrWhiteSpace(configuration.MessageLabels))
            {
                logger.Trace("FAILED: Null configuration or empty message label config");
                return new List<string>();
            }
            // Empty entries are dropped. For example "A;;B;" gives two labels, and a label that
            // turns out empty after replacement is still kept as "".
            var labelArray = configuration.MessageLabels.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < labelArray.Length; i++)
            {
                labelArray[i] = Replace(configuration, user, labelArray[i]);
            }
            return labelArray;
        }

        /// <summary>
        /// Does the actual replacement of the user and domain tokens with the mailbox information
        /// </summary>
        private static string Replace(Configuration configuration, UserConfiguration user, string value)
        {
            // A null configuration or a blank value gives "" and not null, so callers can
            // concatenate the result without checking.
            if (configuration == null)
            {
                logger.Trace("Configuration is null");
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                logger.Trace("value is null");
                return string.Empty;
            }

            // A name that is already a valid email is used as it is. Otherwise the configured
            // domain is appended, so "jdoe" becomes "jdoe@" followed by ExportDomain.
            var safeExportEmail = StringUtil.IsValidEmail(user.ExportName)
                ? user.ExportName
                : string.Format("{0}@{1}", user.ExportName, configuration.ExportDomain);

            var safeImportEmail = StringUtil.IsValidEmail(user.ImportName)
                ? user.ImportName
                : string.Format("{0}@{1}", user.ImportName, configuration.ImportDomain);

            // The order of replacement matters only when an inserted value contains another token.
            // Values are inserted literally and are not scanned again by earlier tokens.
            var replacedString = value
                .Replace("{export.name}", user.ExportName)
                .Replace("{import.name}", user.ImportName)
                .Replace("{export.email}", safeExportEmail)
                .Replace("{import.email}", safeImportEmail)
                .Replace("{given.name}", user.GivenName)
                .Replace("{family.name}", user.FamilyName)
                .Replace("{export.domain}", configuration.ExportDomain)
                .Replace("{import.domain}", configuration.ImportDomain);

            // The trace writes the substituted user names and emails into the log.
            logger.Trace("'" + value + "' achieved replaced string '" + replacedString + "'");
            
            return replacedString ;
        }
    }
}
