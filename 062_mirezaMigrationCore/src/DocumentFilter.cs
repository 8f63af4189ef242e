/*
 * Decides whether a source document or folder should be migrated, using date range, file type and
 * title wildcard rules from the configuration. GetDocumentToFilter builds a DocumentFilterModel
 * from raw item data, deriving extension and MIME type and storing EpochTime for missing dates.
 * CheckDocumentRules then evaluates that model and returns false at the first rule it breaks,
 * after logging a warning. Folders pass every check, and in a failed-items run with forcing
 * enabled every item passes.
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
    public class DocumentFilter
	{
        private static readonly Logger logger = LogManager.GetLogger(StringDecoder.alt(-1720731193));

        /// <summary>
        /// Rules run in this order: date range, excluded types, allowed types, include patterns,
        /// exclude patterns. Range bounds are inclusive, so a date equal to DocumentsFromDate or
        /// DocumentsToDate passes.
        /// </summary>
        public static bool CheckDocumentRules(Configuration configuration, DocumentFilterModel document)
        {
            if (IsForcedFailedItemsRun(configuration)) return true;
            // A DocumentFilterDate of 0 filters on creation time; any other value uses the
            // last-modified time.
            DateTime date = (int)configuration.DocumentFilterDate == 0 ? document.Created : document.LastModified;
            if (!document.IsFolder)
            {
                // Dates equal to EpochTime, which GetDocumentToFilter stores when a date is
                // missing, skip the range check instead of being rejected.
                if (date != DateTimeUtility.EpochTime && (date < configuration.DocumentsFromDate || date > configuration.DocumentsToDate))
                {
                    logger.Warn(StringDecoder.alt(-1720731204), document.MessageId, document.Title, date, configuration.DocumentsFromDate, configuration.DocumentsToDate, configuration.DocumentFilterDate);
                    return false;
                }
                // When neither an extension nor a MIME type is known, both type checks are skipped
                // and only the name rules apply.
                if (!string.IsNullOrEmpty(document.Extension) || !string.IsNullOrEmpty(document.MimeType))
                {
                    string extension;
                    // The prefix makes the extension comparable with the list entries. A missing
                    // extension becomes empty, so only the MIME type can match.
                    extension = ((!string.IsNullOrEmpty(document.Extension)) ? StringDecoder.alt(-1720744736) + document.Extension : string.Empty);
                    string mimeType = document.MimeType;
                    // Exclusion wins: a type found here is rejected even if
                    // DocumentsFolderExtensions also lists it.
                    if (configuration.DocumentsFolderExtensionsExclude.Count > 0 && (configuration.DocumentsFolderExtensionsExclude.Contains(extension) || configuration.DocumentsFolderExtensionsExclude.Contains(mimeType)))
                    {
                        logger.Warn(StringDecoder.alt(-1720731575), document.MessageId, document.Title, document.Extension, document.MimeType, StringUtil.GetListString(configuration.DocumentsFolderExtensionsExclude));
                        return false;
                    }
                    // A type is allowed if the list holds its MIME type, its prefixed extension,
                    // or the decoded token the include check also uses; listing that token lets
                    // every type pass.
                    if (!configuration.DocumentsFolderExtensions.Contains(mimeType) && !configuration.DocumentsFolderExtensions.Contains(extension) && !configuration.DocumentsFolderExtensions.Contains(StringDecoder.alt(-1720741463)))
                    {
                        logger.Warn(StringDecoder.alt(-1720731443), document.MessageId, document.Title, document.Extension, document.MimeType, StringUtil.GetListString(configuration.DocumentsFolderExtensions));
                        return false;
                    }
                }
                try
                {
                    string title = document.Title;
                    // Blank patterns are dropped first, so a list of only blanks imposes no
                    // include rule.
                    List<string> includePatterns = configuration.DocumentNameIncludePatterns.Where((string o) => !string.IsNullOrEmpty(o)).ToList();
                    if (includePatterns.AnyItems() && !includePatterns.Contains(StringDecoder.alt(-1720741463)))
                    {
                        bool matched = false;
                        foreach (string pattern in includePatterns)
                        {
                            // After the first match, later patterns are not compiled. With three
                            // patterns where the first matches, only one WildcardRegex is built.
                            if (!matched)
                            {
                                WildcardRegex wildcardRegex = new WildcardRegex(pattern, RegexOptions.None);
                                if (wildcardRegex.IsMatch(title))
                                {
                                    matched = true;
                                }
                            }
                        }
                        if (!matched)
                        {
                            logger.Warn(StringDecoder.alt(-1720730830), document.MessageId, title, StringUtil.GetListString(configuration.DocumentNameIncludePatterns));
                            return false;
                        }
                    }
                    List<string> excludePatterns = configuration.DocumentNameExcludePatterns.Where((string o) => !string.IsNullOrEmpty(o)).ToList();
                    if (excludePatterns.AnyItems())
                    {
                        foreach (string pattern in excludePatterns)
                        {
                            WildcardRegex wildcardRegex = new WildcardRegex(pattern, RegexOptions.None);
                            if (wildcardRegex.IsMatch(title))
                            {
                                logger.Warn(StringDecoder.alt(-1720730682), document.MessageId, title, StringUtil.GetListString(configuration.DocumentNameExcludePatterns));
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while matching titles is only logged, so the document falls
                    // through to the final true and is kept.
                    logger.Warn(ex, StringDecoder.alt(-1720731026), document.Title);
                }
            }
            return true;
        }
        private static bool IsForcedFailedItemsRun(Configuration o)
        {
            return o.MigrationType == MigrationType.RunFailedItemsOnly && o.ForceFailedItemsIfAny;
        }

        /// <summary>
        /// Folders get empty extension and MIME type, so they are never type-checked. Null dates
        /// become EpochTime, which later exempts them from the date range.
        /// </summary>
        public static DocumentFilterModel GetDocumentToFilter(string messageId, string userImportName, bool isFolder, string itemName, DateTime? createdDate, DateTime? lastModifiedDate, string definedMimeType = null)
        {
            logger.Trace(StringDecoder.alt(-1720731109), messageId, itemName);
            string extension = !isFolder ? StringUtil.GetExtensionSafe(itemName) : string.Empty;
            string mimeType = !isFolder ? StringUtil.GetMimeTypeFromExtension(extension) : string.Empty;
            // When the extension maps to one particular decoded MIME value and the caller supplied
            // a type, the caller's type replaces it.
            if (mimeType.Equals(StringDecoder.alt(-1720730101)) && !string.IsNullOrEmpty(definedMimeType))
            {
                mimeType = definedMimeType;
            }
            return new DocumentFilterModel
            {
                MessageId = messageId,
                UserId = userImportName,
                IsFolder = isFolder,
                Title = itemName,
                Created = (createdDate ?? DateTimeUtility.EpochTime),
                LastModified = (lastModifiedDate ?? DateTimeUtility.EpochTime),
                Extension = extension,
                MimeType = mimeType
            };
        }
    }
}
