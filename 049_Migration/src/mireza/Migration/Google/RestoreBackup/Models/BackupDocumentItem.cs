/*
 * Plain data holder for one backup entry being restored. It links a restore run, a user and a
 * Drive item, and also carries a folder flag, a MIME group, a blob reference and raw JSON
 * metadata.
 */
namespace mireza.Migration.Google.RestoreBackup.Models
{
    public class BackupDocumentItem
    {
        private string _id;
        private string _restoreId;
        private string _userId;
        private string _driveItemId;
        private bool _isFolder;
        private string _mimeGroup;
        private bool _aclChangedItemSpecific;
        private string _blobReference;
        private string _jsonMetadata;
      
        /// <summary>
        /// Each property is a bare get/set over its backing field with no validation, so nulls and
        /// empty strings are kept as given.
        /// </summary>
        public string Id { get => _id; set => _id = value; }
        public string RestoreId { get => _restoreId; set => _restoreId = value; }
        public string UserId { get => _userId; set => _userId = value; }
        public string DriveItemId { get => _driveItemId; set => _driveItemId = value; }
        public bool IsFolder { get => _isFolder; set => _isFolder = value; }
        public string MimeGroup { get => _mimeGroup; set => _mimeGroup = value; }
        public bool AclChangedItemSpecific { get => _aclChangedItemSpecific; set => _aclChangedItemSpecific = value; }
        public string BlobReference { get => _blobReference; set => _blobReference = value; }
        /// <summary>
        /// Holds the metadata as unparsed JSON text; nothing in this class reads or checks it.
        /// </summary>
        public string JsonMetadata { get => _jsonMetadata; set => _jsonMetadata = value; }
    }
}
