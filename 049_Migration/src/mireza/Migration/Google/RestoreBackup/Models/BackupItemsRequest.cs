namespace mireza.Migration.Google.RestoreBackup.Models
{
  
    public class BackupItemsRequest
    {
        string _restoreId;
        string _domain;
        string _bucketName;
        string _userId;
        string _nextPageToken;
        /// <summary>
        /// Null page size and null IsFolder both mean the value is not given.
        /// </summary>
        int? _pageSize;
        bool? _isFolder;

        /// <summary>
        /// RestoreId
        /// </summary>
        /// <see cref="BackupDocumentItem.RestoreId"/>
        public string RestoreId { get => _restoreId; set => _restoreId = value; }
        /// <summary>
        /// Google Apps Domain
        /// </summary>
        /// <see cref="BackupDocumentItem.UserId"/>
        public string Domain { get => _domain; set => _domain = value; }
        /// <summary>
        /// Backup BucketName
        /// </summary>
        public string BucketName { get => _bucketName; set => _bucketName = value; }
        /// <summary>
        /// UserId from Google Apps
        /// </summary>
        /// <see cref="BackupDocumentItem.UserId"/>
        public string UserId { get => _userId; set => _userId = value; }

        /// <summary>
        /// Empty or null for the first page; set from the last response's NextPageToken for the
        /// next one.
        /// </summary>
        public string NextPageToken { get => _nextPageToken; set => _nextPageToken = value; }
        public int? PageSize { get => _pageSize; set => _pageSize = value; }
        public bool? IsFolder { get => _isFolder; set => _isFolder = value; }
    }
}
