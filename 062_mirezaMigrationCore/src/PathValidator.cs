/*
 * Rewrites each segment of a path through the subclass's ValidateItem and keeps original and
 * rewritten paths mapped in two SQLite-backed dictionaries: forward from rewritten to original,
 * reverse from original to rewritten. ValidatePath records the folder flag, rewrites the path from
 * the leaf toward the root through ValidateValue and CheckRenameValidated, then stores it and its
 * ancestors with AddToHistory. When a rewritten path already belongs to a different original, "_1"
 * is appended until the path is free. A path given to PathExistsInDestination stays as the path to
 * keep on every later call until another call replaces it.
 */
using System;
using mireza.Common;
using NLog;
using Pri.LongPath;
namespace mireza.Migration.Core
{
    public abstract class PathValidator:IDisposable
    {
        #region Constructors

        protected PathValidator(Configuration configuration, string userId)
        {
            this.forward = new SqliteBackedDictionary<object>(configuration, userId, "ForwardValidatedPaths", true) { CacheSize = 0 }; 
            this.reverse = new SqliteBackedDictionary<object>(configuration, userId, "ReverseValidatedPaths", true) { CacheSize = 0 };
        }

        #endregion Constructors

        #region Fields

        private static readonly Logger _log = LogManager.GetLogger("PathValidator");
        private readonly SqliteBackedDictionary<object> forward;
        private readonly SqliteBackedDictionary<object> reverse;
        /// <summary>
        /// Set on every ValidatePath call; it is protected, so subclasses can read it in
        /// ValidateItem.
        /// </summary>
        protected bool _isFolder;
        private string existingPath;

        #endregion Fields

        #region Methods

        public string ValidatePath(string pathToValidate, bool isFolder)
        {
            _isFolder = isFolder;

            var validatedPath = this.ValidateValue(pathToValidate);
            this.AddToHistory(pathToValidate, validatedPath);
            return validatedPath;
        }

        public void PathExistsInDestination(string existingPath)
        {
            this.existingPath = existingPath;
        }

        /// <summary>
        /// A top-level value is returned unchanged unless reverse already maps it; every lower
        /// segment is rewritten.
        /// </summary>
        private string ValidateValue(string value)
        {
            if (this.reverse.ContainsKey(value))
            {
                return this.reverse[value]?.ToString();
            }

            PathHelper.GetPathParts(value, out var parent, out var item);

            if (item != null)
            {
                return CheckRenameValidated(value, item, parent);
            }

            return value;
        }

        private string CheckRenameValidated(string value, string item, string parent)
        {
            string newPath;
            // The path that exists in the destination, matched ignoring case, is kept whole
            // together with its parent.
            if (!string.IsNullOrEmpty(this.existingPath) && this.existingPath.Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                newPath = value;
            }
            else
            {
                item = ValidateItem(item);

                newPath = !value.Equals(parent) ? string.Join(@"\", this.ValidateValue(parent), item) : item;
                // The owner test uses object.Equals on the stored value. Each pass appends another
                // "_1", so a folder "Docs" becomes "Docs_1" and then "Docs_1_1".
                while (this.forward.ContainsKey(newPath) && !this.forward[newPath].Equals(value))
                {
                    newPath = SequentialIncrementalValue(newPath, this._isFolder);
                }
            }
            return newPath;
        }

        /// <summary>
        /// Subclasses return the cleaned form of a single path segment.
        /// </summary>
        public abstract string ValidateItem(string item);

        private static string SequentialIncrementalValue(string currentValue, bool isFolder)
        {
            PathHelper.GetPathParts(currentValue, out var parent, out var name);
            var filename = isFolder ? name : name.GetFileNameWithoutExtensionSafe();
            var ext = isFolder ? string.Empty : StringUtil.GetExtensionSafe(name);
            // For files the suffix goes before the extension.
            return parent + @"\" + filename + "_1" + ext;
        }

        /// <summary>
        /// Nothing is written when forward already holds value; otherwise the pair and each
        /// matching pair of ancestors are stored in both maps.
        /// </summary>
        private void AddToHistory(string key, string value)
        {
            if (!this.forward.ContainsKey(value))
            {
                this.forward[value] = key;
                this.reverse[key] = value;

                while (true)
                {
                    PathHelper.GetPathParts(key, out var parentKey, out var itemKey);
                    PathHelper.GetPathParts(value, out var parentValue, out var itemValue);
                    if (itemKey == null)
                    {
                        break;
                    }
                    this.forward[parentValue] = parentKey;
                    this.reverse[parentKey] = parentValue;
                    key = parentKey;
                    value = parentValue;
                }
            }
        }
        public virtual void Dispose()
        {
            SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(this.forward, "ForwardValidatedPaths");
            SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(this.reverse, "ReverseValidatedPaths");
        }

        #endregion Methods
    }
}
