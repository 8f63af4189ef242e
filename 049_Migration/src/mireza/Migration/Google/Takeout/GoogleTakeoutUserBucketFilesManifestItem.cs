/*
 * Describes one file in a user's Takeout bucket: where it comes from, the local name it is saved
 * under, its content hash and size, and which migration types it holds. It also records whether it
 * is a zip, whether it is the first zip, and whether it has been processed. The class only holds
 * state; callers set and read the properties, and ContainsGoogleTakeoutMigrationType answers type
 * queries against TypeContents.
 */
using System.Collections.Generic;

namespace mireza.Migration.Google.Takeout
{
    public class GoogleTakeoutUserBucketFilesManifestItem
    {
        #region privates/ctor

        /// <summary>
        /// Starts as an empty list from the constructor, but the public setter can replace it with
        /// null.
        /// </summary>
        private List<GoogleTakeoutMigrationType> _typeContents;
        private bool _isZipFile;
        private string _sourceURL;
        private string _fileName;
        private string _localFileName;
        private string _contentHash;
        private bool _isFirstZipFile;
        private bool _isProcessed;
        private long? _size;

        /// <summary>
        /// Setting TypeContents here means a new item can answer ContainsGoogleTakeoutMigrationType
        /// with false rather than throwing.
        /// </summary>
        public GoogleTakeoutUserBucketFilesManifestItem()
        {
            TypeContents = new List<GoogleTakeoutMigrationType>();
        }

        #endregion privates/ctor

        public List<GoogleTakeoutMigrationType> TypeContents
        {
            get { return _typeContents; }
            set { _typeContents = value; }
        }

        public bool IsZipFile
        {
            get { return _isZipFile; }
            set { _isZipFile = value; }
        }

        public string SourceURL
        {
            get { return _sourceURL; }
            set { _sourceURL = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string LocalFileName
        {
            get { return _localFileName; }
            set { _localFileName = value; }
        }

        public string ContentHash
        {
            get { return _contentHash; }
            set { _contentHash = value; }
        }

        public bool IsFirstZipFile
        {
            get { return _isFirstZipFile; }
            set { _isFirstZipFile = value; }
        }

        /// <summary>
        /// When true, indicates that the export zip has been processed
        /// </summary>
        public bool IsProcessed
        {
            get { return _isProcessed; }
            set { _isProcessed = value; }
        }

        /// <summary>
        /// A linear Contains over TypeContents, so duplicate entries do no harm. It throws
        /// NullReferenceException if TypeContents has been set to null.
        /// </summary>
        public bool ContainsGoogleTakeoutMigrationType(GoogleTakeoutMigrationType type)
        {
            return TypeContents.Contains(type);
        }

        /// <summary>
        /// Nullable, so null means no size has been recorded, which is distinct from a real size of
        /// 0.
        /// </summary>
        public long? Size
        {
            get { return _size; }
            set { _size = value; }
        }
    }
}
