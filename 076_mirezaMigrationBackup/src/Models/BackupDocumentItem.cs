/*
 * Flat record for one backed-up drive item in a restore, tying restore, user and drive item ids to
 * a blob reference and JSON metadata.
 */
namespace mireza.Migration.Backup.Models
{
    public sealed class BackupDocumentItem
    {
        public string Id { get; set; }
        public string RestoreId { get; set; }
        public string UserId { get; set; }
        public string DriveItemId { get; set; }
        public bool IsFolder { get; set; }
        public string MimeGroup { get; set; }
        public bool AclChangedItemSpecific { get; set; }
        public string BlobReference { get; set; }
        public string JsonMetadata { get; set; }
    }
}
