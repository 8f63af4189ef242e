/*
 * Carries per-user state for a file-system scan: the user's identity and root folder, a depth
 * threshold, running counters and a bag of report items that several threads can add to.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using System.Collections.Concurrent;

namespace mireza.Migration.FileSystem
{
    public class ScanProcessUserContext
    {
        private object _contextLocker = new object();

        private int _pathTooDeep;
        private long _totalFileSize;
        private string _userName;
        private string _rootFolder;
        private ConcurrentBag<ReportItemBase> _reportItems;

        public ScanProcessUserContext()
        {
            // Every context starts with an empty bag, zero file and folder counts, and
            // MaximumPathDepth at 1.
            this.ReportItems = new ConcurrentBag<ReportItemBase>();
            this.UserFilesCount = 0;
            this.UserFoldersCount = 0;
            this.MaximumPathDepth = 1;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the bag and starting counts exist
        /// before the name, root and threshold are set.
        /// </summary>
        public ScanProcessUserContext(string userName, string rootFolder, int pathTooDeep) : this()
        {
            this.UserName = userName;
            this.RootFolder = rootFolder;
            this.PathTooDeep = pathTooDeep;
        }

        public int PathTooDeep
        {
            get => this._pathTooDeep;
            set => this._pathTooDeep = value;
        }

        /// <summary>
        /// Fields rather than properties, so they can be passed by ref, for example to
        /// Interlocked.Increment or Interlocked.Add.
        /// </summary>
        public long UserFilesCount;
        public long UserFoldersCount;
        public long PathTooDeepFiles;
        public long PathTooDeepFolders;
        public long MaximumPathDepth;

        public long TotalFileSize
        {
            get => this._totalFileSize;
            set => this._totalFileSize = value;
        }

        public string UserName
        {
            get => this._userName;
            set => this._userName = value;
        }

        public string RootFolder
        {
            get => this._rootFolder;
            set => this._rootFolder = value;
        }

        public ConcurrentBag<ReportItemBase> ReportItems
        {
            get => this._reportItems;
            set => this._reportItems = value;
        }
    }

}
