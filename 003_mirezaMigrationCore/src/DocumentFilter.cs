/*
 * Decides whether a document or folder should be migrated, using the date, file type and name
 * filters in Configuration. GetDocumentToFilter packs an item's id, name, folder flag and dates
 * into a DocumentFilterModel, deriving extension and MIME type from the name. CheckDocumentRules
 * then runs the rules in this order: date, extension or MIME type, name inclusion, name exclusion.
 * At the first rule that fails it logs a warning and returns false.
 */
using System;
using System.Linq;
using mireza.Common;
using NLog;

namespace mireza.Migration.Core
{
    public class DocumentFilter
    {
        private static readonly Logger Logger = LogManager.GetLogger(nameof(DocumentFilter));

        /// <summary>
        /// Checks to see if the document passes all defined rules
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <param name="document">Document</param>
        /// <returns>True if the document passes all rules, otherwise False</returns>
        public static bool CheckDocumentRules(Configuration configuration, DocumentFilterModel document)
        {
            // Configuration chooses the date: the created date for Created, otherwise the last
            // modified date.
            var filterDate = configuration.DocumentFilterDate == DocumentFilterDateTypes.Created
                ? document.Created
                : document.LastModified;

            // Check against date rules
            if (document.IsFolder == false)
            {
                // EpochTime marks a missing date (GetDocumentToFilter substitutes it for null), so
                // such documents skip the date rule. Both bounds are inclusive: a date equal to
                // DocumentsFromDate or DocumentsToDate passes.
                if (filterDate != DateTimeUtility.EpochTime && (filterDate < configuration.DocumentsFromDate || filterDate > configuration.DocumentsToDate))
                {
                    Logger.Warn("File {0}:{1} excluded due to date restriction: {2}, {3}, {4}, {5}",
                        document.MessageId, document.Title, filterDate, configuration.DocumentsFromDate,
                        configuration.DocumentsToDate, configuration.DocumentFilterDate);
                    return false;
                }

                // Check against the extension/file type rules
                if (!string.IsNullOrEmpty(document.Extension) ||
                    !string.IsNullOrEmpty(document.MimeType))
                {
                    // The separator is prepended so the extension can be compared with list
                    // entries in that form; with no extension the value is empty and only the MIME
                    // type can match. Files with neither an extension nor a MIME type skip both
                    // extension rules.
                    var dotExtension = !string.IsNullOrEmpty(document.Extension)
                        ? StringUtil.ExtensionSeparator + document.Extension
                        : string.Empty;
                    var mimeType = document.MimeType;
                    
                    // If excluding file extension then exit
                    if (configuration.DocumentsFolderExtensionsExclude.Count > 0)
                    {
                        // A match on either the dotted extension or the MIME type is enough to
                        // reject.
                        if (configuration.DocumentsFolderExtensionsExclude.Contains(dotExtension) ||
                            configuration.DocumentsFolderExtensionsExclude.Contains(mimeType))
                        {
                            Logger.Warn("File {0}:{1} excluded due to extension exclusion restriction: Extension: {2}, MimeType: {3},  {4}",
                                document.MessageId, document.Title, document.Extension, document.MimeType,
                                configuration.DocumentsFolderExtensionsExclude.GetListString());
                            return false;
                        }
                    }

                    // If supporting specific file extensions then see if this doc's extension is in the list
                    if (!configuration.DocumentsFolderExtensions.Contains(mimeType) &&
                        !configuration.DocumentsFolderExtensions.Contains(dotExtension) &&
                        !configuration.DocumentsFolderExtensions.Contains("*"))
                    {
                        // Reached when neither the MIME type, the dotted extension nor "*" is in
                        // the inclusion list, so an empty inclusion list rejects every file that
                        // has an extension or MIME type.
                        Logger.Warn("File {0}:{1} removed  due to extension inclusion restriction: Extension: {2}, MimeType: {3},  {4}",
                            document.MessageId, document.Title, document.Extension, document.MimeType, configuration.DocumentsFolderExtensions.GetListString());
                        return false;
                    }
                }

                // Check against the documentName exclusion rules
                try
                {
                    var documentName = document.Title;

                    // Empty entries are dropped first, so a list holding only empty strings sets
                    // no inclusion rule; "*" also turns the rule off.
                    var documentNameIncludePatterns = configuration.DocumentNameIncludePatterns.Where(i => !string.IsNullOrEmpty(i)).ToList();
                    if (documentNameIncludePatterns.Any() && !documentNameIncludePatterns.Contains("*"))
                    {
                        var combinedMatch = false;
                        foreach (string pattern in documentNameIncludePatterns)
                        {
                            // Stops at the first pattern that matches; one match is enough to
                            // include.
                            if (combinedMatch == true)
                                break;

                            var wildcardRegex = new WildcardRegex(pattern);
                            if (wildcardRegex.IsMatch(documentName))
                                combinedMatch = true;
                        }

                        if (combinedMatch == false)
                        {
                            Logger.Warn("File inclusion pattern: {0}:{1}, {2}",
                                document.MessageId, documentName, configuration.DocumentNameIncludePatterns.GetListString());
                            return false;
                        }
                    }

                    // Exclusion is checked after inclusion, so a title that matches both an
                    // include and an exclude pattern is rejected.
                    var documentNameExcludePatterns = configuration.DocumentNameExcludePatterns.Where(i => !string.IsNullOrEmpty(i)).ToList();
                    if (documentNameExcludePatterns.Any())
                    {
                        foreach (string pattern in documentNameExcludePatterns)
                        {
                            var wildcardRegex = new WildcardRegex(pattern);
                            if (wildcardRegex.IsMatch(documentName))
                            {
                                Logger.Warn("File exclusion pattern match for file: {0}:{1}, {2}",
                                    document.MessageId, documentName, configuration.DocumentNameExcludePatterns.GetListString());
                                return false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the name rules is logged, and the document then falls
                    // through to the accepted result.
                    Logger.Warn(ex, "Error checking filename rules for filename: " + document.Title);
                }
            }

            // Folders come straight here, so they are never filtered out.
            return true;
        }

        /// <summary>
        /// Bundles up a document object to be filtered.
        /// </summary>
        /// <param name="messageId">Item message id</param>
        /// <param name="userImportName">User import name</param>
        /// <param name="isFolder">Flag to indicate if it is a folder migration or not</param>
        /// <param name="itemName">item name</param>
        /// <param name="createdDate">Item created date</param>
        /// <param name="lastModifiedDate">Item last modified date</param>
        /// <returns>The built Document Model</returns>
        public static DocumentFilterModel GetDocumentToFilter(string messageId, string userImportName, bool isFolder, string itemName,
            DateTime? createdDate, DateTime? lastModifiedDate)
        {
            Logger.Trace("DocumentFilter.GetDocumentToFilter: {0}, {1}", messageId, itemName);

            // Folders get an empty extension and MIME type; for files the MIME type is derived
            // from the extension.
            var extension = isFolder ? string.Empty : StringUtil.GetExtensionSafe(itemName);
            var mimeType = isFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(extension);

            // Missing dates become EpochTime, which CheckDocumentRules treats as having no date.
            return new DocumentFilterModel(){
                MessageId = messageId,
                UserId = userImportName,
                IsFolder = isFolder,
                Title = itemName,
                Created = createdDate ?? DateTimeUtility.EpochTime,
                LastModified = lastModifiedDate ?? DateTimeUtility.EpochTime,
                Extension = extension,
                MimeType = mimeType
            };
        }
    }
}
