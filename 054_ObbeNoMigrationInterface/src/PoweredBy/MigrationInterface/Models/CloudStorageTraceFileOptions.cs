/*
 * Describes one set of trace files to watch: a folder, name patterns for regular, orphaned and
 * active files, a file name, and a temp subfolder whose path is derived from the folder.
 */
using System;
using System.IO;

namespace PoweredBy.MigrationInterface.Models
{
    public class CloudStorageTraceFileOptions
    {
        /// <summary>
        /// Each instance gets a fresh Guid at construction, so two options objects have different
        /// Ids even when all their other settings match.
        /// </summary>
        private readonly Guid _id;
        private string _folder;
        private string _orphanedFileNamePattern;
        private string _fileNamePattern;
        private string _activeTraceFilesPattern;
        private string _fileName;
        private string _tempFolderName = "TempForCloudStorageJob";

        public CloudStorageTraceFileOptions()
        {
            _id = Guid.NewGuid();
        }

        public Guid Id => _id;

        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        public string FileNamePattern
        {
            get { return _fileNamePattern; }
            set { _fileNamePattern = value; }
        }

        public string OrphanedFileNamePattern
        {
            get { return _orphanedFileNamePattern; }
            set { _orphanedFileNamePattern = value; }
        }

        public string ActiveTraceFilesPattern
        {
            get { return _activeTraceFilesPattern; }
            set { _activeTraceFilesPattern = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string TempFolderName
        {
            get { return _tempFolderName; }
            set { _tempFolderName = value; }
        }

        /// <summary>
        /// Combines the two values on each read, e.g. a Folder of C:\Logs gives
        /// C:\Logs\TempForCloudStorageJob by default; a null Folder makes Path.Combine throw.
        /// </summary>
        public string TempFolderPath => Path.Combine(Folder, TempFolderName);
    }
}
