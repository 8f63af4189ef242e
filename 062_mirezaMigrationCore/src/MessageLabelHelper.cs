/*
 * Expands placeholder tokens in configured folder names and message labels into per-user values.
 * Each public getter takes one configuration string and passes it to ReplaceLabel.
 * GetReplacedMessageLabels first splits its semicolon-separated list. ReplaceLabel builds full
 * export and import addresses, then substitutes the MessageLabelDefinitions tokens one after
 * another. A null configuration or a blank label gives an empty result.
 */
namespace mireza.Migration.Core
{
    using System.Collections.Generic;

    using mireza.Common;

    using NLog;

    public static class MessageLabelHelper
    {
        #region Private Fields

        private static readonly Logger Logger = LogManager.GetLogger("MessageLabelHelper");

        /// <summary>Separates a label's top-level folder from the folder path below it.</summary>
        public const string FOLDERSEPARATER = "/";

        #endregion Private Fields

        #region Public Methods

        public static string GetReplacedTopLevelFolder(Configuration configuration, UserConfiguration user)
        {
            Logger.Trace("Enter", nameof(GetReplacedTopLevelFolder));

            var result = ReplaceLabel(configuration, user, configuration.SharePointTopLevelFolder);
            // Only the top-level folder gets this extra step. For an Office365 import every slash
            // becomes an underscore, so "A/B" turns into "A_B".
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                result = result.Replace('/', '_');
            }

            return result;
        }

        public static string GetReplacedOrphanFolder(Configuration configuration, UserConfiguration user)
        {
            Logger.Trace("Enter", nameof(GetReplacedOrphanFolder));

            return ReplaceLabel(configuration, user, configuration.OrphanedItemsFolder);
        }

        public static string GetReplacedOversizedAttachmentsFolder(Configuration configuration, UserConfiguration user)
        {
            Logger.Trace("Enter", nameof(GetReplacedOversizedAttachmentsFolder));

            return ReplaceLabel(configuration, user, configuration.OversizedAttachmentsFolder);
        }

        public static string GetReplacedArchiveFolderStructureName(Configuration configuration, UserConfiguration user)
        {
            Logger.Trace("Enter", nameof(GetReplacedArchiveFolderStructureName));

            return ReplaceLabel(configuration, user, configuration.ArchiveFolderStructureName);
        }

        public static IEnumerable<string> GetReplacedMessageLabels(Configuration configuration, UserConfiguration user)
        {
            Logger.Trace("Enter", nameof(GetReplacedMessageLabels));

            // Returns an empty list instead of null, so callers can enumerate the result without
            // checking it.
            if (configuration == null || string.IsNullOrWhiteSpace(configuration.MessageLabels))
            {
                Logger.Trace("Exit empty");
                return new List<string>();
            }

            string[] result;

            // RemoveEmptyEntries turns "A;;B;" into ["A","B"], but a whitespace-only entry such as
            // " " survives the split and ReplaceLabel turns it into an empty string.
            result = configuration.MessageLabels.Split(
                new[] { ';' },
                System.StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < result.Length; i++)
            {
                // Replaces each entry in place, so the returned sequence is the split array
                // itself, in its original order.
                result[i] = ReplaceLabel(configuration, user, result[i]);
            }

            return result;
        }

        #endregion Public Methods

        #region Private Methods

        private static string ReplaceLabel(Configuration config, UserConfiguration user, string label)
        {
            if (config == null)
            {
                Logger.Trace("Exit null-0");
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(label))
            {
                Logger.Trace("Exit empty-1");
                return string.Empty;
            }

            var exportName = StringUtil.IsValidEmail(user.ExportName)
                ? user.ExportName
                : $"{user.ExportName}@{config.ExportDomain}";

            var importName = StringUtil.IsValidEmail(user.ImportName)
                ? user.ImportName
                : $"{user.ImportName}@{config.ImportDomain}";

            // Each Replace works on the output of the previous one, so text inserted early can
            // still be matched by later tokens. The WITHDOMAIN tokens take the raw names, while
            // the ADDRESS tokens take the built addresses. With a null replacement, string.Replace
            // removes the token.
            var result = label.Replace(MessageLabelDefinitions.EXPORTNAMEWITHDOMAIN, user.ExportName)
                .Replace(MessageLabelDefinitions.IMPORTNAMEWITHDOMAIN, user.ImportName)
                .Replace(MessageLabelDefinitions.EXPORTADDRESS, exportName)
                .Replace(MessageLabelDefinitions.IMPORTADDRESS, importName)
                .Replace(MessageLabelDefinitions.GIVENNAME, user.GivenName)
                .Replace(MessageLabelDefinitions.SURNAME, user.FamilyName)
                .Replace(MessageLabelDefinitions.EXPORTDOMAIN, config.ExportDomain)
                .Replace(MessageLabelDefinitions.IMPORTDOMAIN, config.ImportDomain);

            Logger.Trace("{0} -> {1}", label, result);
            return result;
        }

        #endregion Private Methods
    }
}
