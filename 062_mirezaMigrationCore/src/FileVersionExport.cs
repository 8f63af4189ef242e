/*
 * Plain data holders for file versions: FileVersion carries a version and a label, FileVersionBase
 * a size and an id, and FileVersionExport adds a check-in comment, a creation time, authors, and
 * its own version and label. String fields start as empty strings. Only the two-argument
 * FileVersion constructor turns null arguments into empty strings; the setters store null as
 * given.
 */
using System;

namespace mireza.Migration.Core
{
    public class FileVersion
    {
        private string _version = string.Empty;
        public string Version { get { return _version; } set { _version = value; } }

        private string _versionLabel = string.Empty;
        public string VersionLabel { get { return _versionLabel; } set { _versionLabel = value; } }

        public FileVersion()
        {
        }

        public FileVersion(string version, string versionLabel)
        {
            Version = version ?? string.Empty;
            VersionLabel = versionLabel ?? string.Empty;
        }
    }

    public class FileVersionBase
    {
        private long _size;
        public long Size { get { return _size; } set { _size = value; } }

        private string _id = string.Empty;

        public FileVersionBase()
        {
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }

    public class FileVersionExport : FileVersionBase
    {
        private string _checkInComment = string.Empty;
        public string CheckInComment { get { return _checkInComment; } set { _checkInComment = value; } }

        private DateTime _created;
        /// <summary>
        /// An unset Created stays at DateTime.MinValue.
        /// </summary>
        public DateTime Created { get { return _created; } set { _created = value; } }

        private string _createdBy = string.Empty;
        public string CreatedBy { get { return _createdBy; } set { _createdBy = value; } }

        private string _versionLabel = string.Empty;
        /// <summary>
        /// These VersionLabel and Version properties are separate from FileVersion's, since this
        /// class derives from FileVersionBase.
        /// </summary>
        public string VersionLabel { get { return _versionLabel; } set { _versionLabel = value; } }

        private string _version = string.Empty;
        public string Version { get { return _version; } set { _version = value; } }

        private string _lastModifiedBy = string.Empty;
        public string LastModifiedBy { get { return _lastModifiedBy; } set { _lastModifiedBy = value; } }

        public FileVersionExport()
        {
        }
    }
}
