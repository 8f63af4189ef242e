/*
 * Cleans SharePoint Online folder paths and file names, and keeps file names unique within each
 * path. ValidFile scrubs the stem of a name. GetFileNameWithoutLimitations then applies the
 * reserved-string and special-character rules and records the result in a SQLite-backed dictionary
 * keyed by path and name, appending underscores until the key is free. A static lock shared by all
 * instances guards that check-and-add, and Clear disposes both the base validator and the
 * dictionary.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// Path and file name validator for OneDrive for Business and SharePoint Online
    /// </summary>
    public class SharePointOnlinePathValidator : PathValidator, ISharePointOnlinePathValidator
    {
        private readonly SqliteBackedDictionary<object> _entries;
        /// <summary>
        /// Path and file name validator for OneDrive for Business and SharePoint Online
        /// </summary>
        public SharePointOnlinePathValidator(Configuration configuration, string userId) : base(configuration, userId)
        {
            _entries = new SqliteBackedDictionary<object>(configuration, userId, nameof(SharePointOnlinePathValidator), true);
        }
        /// <summary>
        /// Validate folder string
        /// </summary>
        public override string ValidateItem(string? item)
        {
            return SharePointOnlineValidation.ValidateFolder(item);
        }
        /// <summary>
        /// Validate Path
        /// </summary>
        public string ValidPath(string path)
        {
            ThrowIf.Argument.IsNull(path, nameof(path));
            // A missing leading slash is added before first-folder validation, so "Docs/a" becomes
            // "/Docs/a".
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }

            path = SharePointOnlineValidation.ValidateFirstFolder(path);
            path = ValidatePath(path, true);

            return path;
        }

        /// <summary>
        /// Being static, this lock serializes the check-then-add below across every validator
        /// instance, so two threads cannot claim the same name.
        /// </summary>
        private static readonly object Lock = new();

        /// <summary>
        /// Validate File Path
        /// </summary>
        public string ValidFile(string? fileName, string path)
        {
            // An empty name is returned as it is, without touching the dictionary.
            if (fileName.Length > 0)
            {
                var extension = StringUtil.GetExtensionSafe(fileName).Trim();
                fileName = fileName
                    .GetFileNameWithoutExtensionSafe()
                    .RemoveInvalidFileFolderNameChars()
                    .RemoveCharacterLiterals()
                    .ReplaceNonPrintableCharacters('_')
                    ;
                // If scrubbing leaves an empty stem while an extension remains, the extension text
                // becomes the whole name, so the result is not empty.
                if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(extension))
                {
                    fileName = extension;
                    extension = string.Empty;
                }
                fileName = fileName?.Trim();
                fileName = GetFileNameWithoutLimitations(fileName + extension, path);
            }
            return fileName;
        }

        private string GetFileNameWithoutLimitations(string fileName, string path)
        {
            var fileNameWithoutLimitations = fileName;
            var newfileNameWithoutLimintations = fileNameWithoutLimitations;
            var extension = StringUtil.GetExtensionSafe(fileNameWithoutLimitations);
            fileNameWithoutLimitations = fileNameWithoutLimitations.GetFileNameWithoutExtensionSafe();
            fileNameWithoutLimitations = SharePointOnlineValidation.SharePointReservedStrings(fileNameWithoutLimitations);
            Array.ForEach(SharePointOnlineValidation.SpecialChars, c => fileNameWithoutLimitations = fileNameWithoutLimitations.Replace(c.ToString(), "_"));
            // TrimEnd with an empty array strips trailing white space.
            fileNameWithoutLimitations = fileNameWithoutLimitations.TrimEnd(Array.Empty<char>());
            // The stored value is the path plus the name as passed in, before any cleanup.
            var key = path + "/" + newfileNameWithoutLimintations;
            lock (Lock)
            {
                if (!_entries.ContainsKey(path + "/" + fileNameWithoutLimitations + extension))
                {
                    _entries.Add(path + "/" + fileNameWithoutLimitations + extension, key);
                }
                else
                {
                    // Underscores go before the extension until the key is unused, so a second
                    // "a.txt" in "/Docs" becomes "a_.txt" and a third becomes "a__.txt". Both
                    // branches record the chosen key, so later calls see it as taken.
                    while (_entries.ContainsKey(path + "/" + fileNameWithoutLimitations + extension))
                    {
                        fileNameWithoutLimitations += "_";
                    }
                    _entries.Add(path + "/" + fileNameWithoutLimitations + extension, key);
                }
            }
            return fileNameWithoutLimitations + extension;
        }

        /// <summary>
        /// Clear path and file cache
        /// </summary>
        public void Clear()
        {
            base.Dispose();
            // Disposal takes the same lock, so it cannot run in the middle of a name claim.
            lock (Lock)
            {
                SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(_entries, nameof(SharePointOnlinePathValidator));
            }
        }

        void ISharePointOnlinePathValidator.PathExistsInDestination([NotNull] string path)
        {
            base.PathExistsInDestination(path);
        }
    }
}
