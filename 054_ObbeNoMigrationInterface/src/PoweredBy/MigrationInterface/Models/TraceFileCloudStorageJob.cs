/*
 * One unit of trace upload work: the files to send, the watcher settings they belong to, and
 * whether sent files are deleted from disk; DispatchMigrationTraceFilesJobs takes a sequence of
 * these.
 */
using System.Collections.Generic;
using System.IO;

namespace PoweredBy.MigrationInterface.Models
{
    public class TraceFileCloudStorageJob
    {
        /// <summary>
        /// Starts as an empty list, so it can be enumerated before any files are assigned.
        /// </summary>
        private IEnumerable<FileInfo> _filesToTransfer = new List<FileInfo>();
        private CloudStorageTraceFilesWatcherSettings _settings;
        private bool _removeSentFilesFromDisk;

        public IEnumerable<FileInfo> FilesToTransfer
        {
            get { return _filesToTransfer; }
            set { _filesToTransfer = value; }
        }

        public CloudStorageTraceFilesWatcherSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public bool RemoveSentFilesFromDisk
        {
            get { return _removeSentFilesFromDisk; }
            set { _removeSentFilesFromDisk = value; }
        }
    }
}
