namespace mireza.Migration.Backup.Models
{
    public sealed class BackupItemsRequest
    {
        public string RestoreId { get; set; }
        public string Domain { get; set; }
        public string BucketName { get; set; }
        public string UserId { get; set; }

        /// <summary>
        /// Continuation token to resume or get the following items
        /// </summary>
        public string NextPageToken { get; set; }

        /// <summary>
        /// Number of items to get per request.
        /// </summary>
        public int? PageSize { get; set; }

        public bool? IsFolder { get; set; }
    }
}
