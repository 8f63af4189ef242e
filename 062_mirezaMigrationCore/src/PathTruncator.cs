/*
 * Shortens paths to fit a per-segment limit and a whole-path limit, while keeping each original
 * path mapped to one distinct short path. Truncate runs a Parts pass and then a Full pass through
 * the recursive TruncateValue, which walks from the leaf toward the root and hands over-long
 * segments to CheckRenameTruncated. When two originals would share a short path,
 * SequentialIncrementalValue gives one of them a "~n" counter. Two SQLite-backed dictionaries hold
 * the shared state: forward maps each short path to its original, reverse maps each original to
 * its short path, and AddToHistory fills both for a path and all its ancestors. Truncate stores
 * the folder flag, root path and existing-path hint in fields that the helpers read, so calls on
 * one instance must not overlap.
 */
using System;
using System.Linq;
using NLog;
using Pri.LongPath;
using mireza.Common;
using mireza.Migration.Core.Exceptions;

namespace mireza.Migration.Core
{
    public class PathTruncator
    {
        #region Constructors
        public PathTruncator(Configuration configuration, string userId)
        {
            // forward holds short path to original path and reverse holds original to short path;
            // both are built from the same configuration and user id.
            this.forward = new SqliteBackedDictionary<object>(configuration, userId, "ForwardTruncatedPaths", true);
            this.reverse = new SqliteBackedDictionary<object>(configuration, userId, "ReverseTruncatedPaths", true);
        }
        #endregion Constructors

        #region Fields

        private static readonly Logger _log = LogManager.GetLogger("PathTruncator");
        private readonly SqliteBackedDictionary<object> forward;
        private readonly SqliteBackedDictionary<object> reverse;
        private string longestExistingPath;
        private bool isFolder;
        /// <summary>
        /// At int.MaxValue the Full pass has no practical effect until a caller sets a smaller
        /// limit, since no path length reaches it.
        /// </summary>
        private int maxPath = int.MaxValue;
        /// <summary>
        /// Segments longer than this are cut in the Parts pass to MaxPathPart - 1 characters, which
        /// is 127 by default.
        /// </summary>
        private int maxPathPart = 128;
        private string rootPath = string.Empty;

        #endregion Fields

        #region Enums

        /// <summary>
        /// Selects the limit that TruncateValue tests and the length that Truncate(TruncationType,
        /// string) cuts to.
        /// </summary>
        public enum TruncationType
        {
            /// <summary>
            /// Each path segment is checked on its own against MaxPathPart.
            /// </summary>
            Parts,
            /// <summary>
            /// The whole path is checked against MaxPath, and a segment cut for it shrinks to
            /// FILE_NAME_LENGTH characters.
            /// </summary>
            Full
        }

        #endregion Enums

        #region Properties

        /// <summary>
        /// Whole-path limit for the Full pass; a path whose length equals or exceeds it gets
        /// shortened.
        /// </summary>
        public int MaxPath
        {
            get
            {
                return this.maxPath;
            }
            set
            {
                this.maxPath = value;
            }
        }

        public int MaxPathPart
        {
            get
            {
                return this.maxPathPart;
            }
            set
            {
                this.maxPathPart = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Drops every stored mapping, so later calls no longer reuse earlier short paths or steer
        /// around them.
        /// </summary>
        public void Clear()
        {
            this.forward?.Clear();
            this.reverse?.Clear();
        }

        /// <summary>
        /// Releases both dictionaries through the shared helper, each under the name it was created
        /// with.
        /// </summary>
        public void Dispose()
        {
            SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(this.forward, "ForwardTruncatedPaths");
            SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(this.reverse, "ReverseTruncatedPaths");
        }

        /// <summary>
        /// The Parts pass runs first, so over-long segments are already cut when the Full pass
        /// measures the total length. longestExistingPath names a path that CheckRenameTruncated
        /// keeps as it is when the recursion reaches it.
        /// </summary>
        public string Truncate(string path, bool isFolder, string longestExistingPath = null)
        {
            this.longestExistingPath = longestExistingPath;
            this.isFolder = isFolder;

            // rootPath is read later by CheckForNameOnlyMatch to tell whether the short path
            // belongs to this original.
            this.rootPath = path;
            // Truncate when path/path parts exceed maxPathPart or maxPath
            var truncated = this.TruncateValue(this.TruncateValue(path, 0, TruncationType.Parts), 0, TruncationType.Full);
            // Recording before the collision check makes a fresh short path owned by path, so
            // CheckForNameOnlyMatch returns it unchanged. If another original already owns it,
            // forward is left alone and the check below picks a new name.
            this.AddToHistory(path, truncated);

            truncated = this.CheckForNameOnlyMatch(truncated, isFolder);
            return truncated;
        }

        /// <summary>
        /// Returns truncated when it is the unchanged path or already maps back to rootPath.
        /// Otherwise it steps the "~n" counter up to 1000 times until a candidate is not a key in
        /// reverse, records that candidate for rootPath and returns it; if every try fails it
        /// throws PathTruncationException.
        /// </summary>
        private string CheckForNameOnlyMatch(string truncated, bool isFolder)
        {
            var counter = 0;
            var originalPathOfTruncatedValue = string.Empty;
            // Finds which original path, if any, already owns this short path.
            if (this.forward.ContainsKey(truncated))
            {
                originalPathOfTruncatedValue = this.forward[truncated]?.ToString();
            }
            if (this.rootPath.Equals(truncated, StringComparison.OrdinalIgnoreCase))
            {
                return truncated;
            }
            if (this.rootPath.Equals(originalPathOfTruncatedValue, StringComparison.OrdinalIgnoreCase))
            {
                return truncated;
            }

            _log.Debug("Checking truncated value for last written values. Initial value => {truncated} original => {truncatedLastWriteValue}", this.rootPath, originalPathOfTruncatedValue);
            for (; counter < 1000; counter++)
            {
                _log.Debug("Truncation tried amout=> {counter} ");
                // Each try counts up from the previous candidate: "abcdefghij~" gives
                // "abcdefghi~1", then "abcdefghi~2".
                var lastWriteCandidate = SequentialIncrementalValue(truncated, isFolder);
                _log.Debug("Trying with last write candidate {lastWriteCandidate} =>{counter} ", truncated, lastWriteCandidate);
                // A candidate without "~" comes back from SequentialIncrementalValue unchanged, so
                // it is accepted here unless it is a key in reverse.
                if (!this.reverse.TryGetValue(lastWriteCandidate, out var _))
                {
                    _log.Debug("Truncation found in reverse candidates. {lastWriteCandidate}", lastWriteCandidate);
                    // reverse is written directly here because AddToHistory writes nothing when
                    // forward already holds the candidate.
                    this.reverse[this.rootPath] = lastWriteCandidate;
                    _log.Debug("Truncated folder last write value found, Original path => {rootPath} modified => {lastWriteCandidate}", this.rootPath, lastWriteCandidate);
                    this.AddToHistory(this.rootPath, lastWriteCandidate);
                    _log.Debug("Added to history {lastWriteCandidate}", lastWriteCandidate);
                    return lastWriteCandidate;
                }
                else
                {
                    _log.Debug("Truncation not found in reverse candidates. {truncated} => {lastWriteCandidate} and not usable", truncated, lastWriteCandidate);
                    truncated = lastWriteCandidate;
                    continue;
                }
            }
            throw new PathTruncationException($"Truncated folder last write value found, Original path => {this.rootPath}");
        }

        // called recursively
        private string TruncateValue(string value, int pathSize, TruncationType truncationType)
        {
            // A value already seen as an original returns its stored short form, so the recursion
            // also reuses an ancestor's earlier mapping.
            if (this.reverse.ContainsKey(value))
            {
                return this.reverse[value]?.ToString();
            }

            // A value already stored as a short path is kept as it is rather than shortened again.
            if (this.forward.ContainsKey(value))
            {
                return value;
            }

            // A null item ends the recursion; such a value is handled whole below.
            PathHelper.GetPathParts(value, out var parent, out var item);

            // In the Full pass, pathSize is the length of the segments already handled below this
            // value plus their separators, so the test is on the total path length. Example with
            // MaxPath 30: at the top pathSize is 0, so a 34-character path fails the test and its
            // leaf is cut first.
            if (item != null &&
                ((truncationType == TruncationType.Parts && item.Length > this.MaxPathPart) ||
                 (truncationType == TruncationType.Full && value.Length >= this.MaxPath - pathSize)))
            {
                return this.CheckRenameTruncated(value, pathSize, truncationType, item, parent);
            }

            // A top value that is itself too long is cut whole, and it is passed in as both item
            // and parent.
            if (item == null &&
                ((truncationType == TruncationType.Parts && value.Length > this.MaxPathPart) ||
                 (truncationType == TruncationType.Full && value.Length >= this.MaxPath - pathSize)))
            {
                return CheckRenameTruncated(value, pathSize, truncationType, value, value);
            }

            if (item == null)
            {
                return value;
            }

            // Keeps this segment and recurses into the parent, adding the segment's length plus
            // one for the backslash to pathSize.
            return string.Join(@"\", this.TruncateValue(parent, pathSize + item.Length + 1, truncationType), item);
        }

        /// <summary>
        /// Cuts item and rebuilds the path over the recursively shortened parent. It then steps the
        /// "~n" counter while forward says the result belongs to a different original, compared
        /// ignoring case.
        /// </summary>
        private string CheckRenameTruncated(string value, int pathSize, TruncationType truncationType, string item, string parent)
        {
            item = this.Truncate(truncationType, item);
            string newPath;
            // longestExistingPath is compared with case-sensitive Equals, and a match keeps the
            // whole value unshortened, parent included.
            if (this.longestExistingPath != null && this.longestExistingPath.Equals(value))
            {
                newPath = value;
            }
            else
            {
                // value equal to parent marks the top-level case from TruncateValue, where the cut
                // item alone becomes the new path.
                newPath = !value.Equals(parent, StringComparison.OrdinalIgnoreCase)
                    ? string.Join(@"\", this.TruncateValue(parent, pathSize + item.Length + 1, truncationType),
                                  item)
                    : item;
            }

            // Comparing owners lets an original that already owns newPath keep it instead of
            // getting a new counter.
            while (this.forward.ContainsKey(newPath) && !this.forward[newPath].ToString().Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                newPath = SequentialIncrementalValue(newPath, this.isFolder);
            }

            return newPath;
        }

        /// <summary>
        /// Strips characters that are invalid in file names or paths. If the result is still longer
        /// than size, it keeps the first size - (extension length + 1) name characters, adds "~"
        /// and the extension, so the result is exactly size long. Example for the folder
        /// "abcdefghijklmnop" in the Full pass: size 11, empty extension, result "abcdefghij~".
        /// When the extension alone leaves no room, only the character removal applies.
        /// </summary>
        private string Truncate(TruncationType truncationType, string truncate)
        {
            // Parts cuts to one character under MaxPathPart, so a cut segment ends under the Parts
            // limit.
            var size = truncationType == TruncationType.Parts ? this.MaxPathPart - 1 : FILE_NAME_LENGTH;
            // this might be an issue if forward slash is the character but not sure what to expect in case a
            //  file Name might contain a forward slash
            truncate = new string(truncate
                                  .Where(cc => !Path.GetInvalidFileNameChars().Contains(cc))
                                  .Where(db => !Path.GetInvalidPathChars().Contains(db))
                                  .ToArray());

            // Folders are cut as one name; files keep their extension intact.
            var name = this.isFolder ? truncate : truncate.GetFileNameWithoutExtensionSafe();
            var ext = this.isFolder ? string.Empty : StringUtil.GetExtensionSafe(truncate);
            var extensionLength = ext.Length + 1;
            if (truncate.Length > size)
            {
                if (extensionLength <= size)
                {
                    name = name.Substring(0, size - extensionLength) + "~";
                }
                else
                {
                    _log.Debug("Not truncating {truncate}", truncate);
                }
            }
            truncate = name + ext;
            return truncate;
        }

        /// <summary>
        /// Only changes a name holding "~" followed by digits or ending in "~" (read as 0); any
        /// other value comes back unchanged.
        /// </summary>
        private static string SequentialIncrementalValue(string currentValue, bool isFolder)
        {
            PathHelper.GetPathParts(currentValue, out var parent, out var name);
            var fileName = isFolder ? name : name.GetFileNameWithoutExtensionSafe();
            var ext = isFolder ? string.Empty : StringUtil.GetExtensionSafe(name);
            // counterIndex is one past the last "~", or 0 when there is no "~", which skips the
            // rename.
            var counterIndex = fileName.LastIndexOf('~') + 1;
            // For folders, "abcdefghi~9" parses 9, becomes 10 and gives up three characters to
            // make "abcdefgh~10". For "abc~" nothing parses, so counter stays 0, rises to 1 and
            // gives "ab~1".
            if (counterIndex > 0 && (int.TryParse(fileName.Substring(counterIndex), out var counter) || counterIndex == fileName.Length))
            {
                counter++;
                // Replaces the last (digits of the new counter + 1) characters of the name with
                // "~" and the counter, so the name keeps its length and the next call reads it.
                currentValue = string.Join(@"\", parent, fileName.Substring(0, fileName.Length - (counter.ToString().Length + 1)) + "~" + counter + ext);
            }

            return currentValue;
        }

        /// <summary>
        /// When forward does not yet hold value, stores the pair in both maps and then pairs each
        /// parent of value with the matching parent of key, level by level up to the top. This
        /// relies on both paths having the same number of segments, which the truncation keeps.
        /// Ancestor pairs are overwritten without a collision check.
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
                    // A null item in key marks the top, where no parent is left to pair.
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
        #endregion Methods
        #region private members

        /// <summary>
        /// Length a segment is cut to in the Full pass.
        /// </summary>
        public const int FILE_NAME_LENGTH = 11;
        public const int FORWARD_SLASH_LENGTH = 1;
        public const int TruncationSize = 12;

        #endregion private members
    }
}
