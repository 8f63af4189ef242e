/*
 * Plain data record for one backed-up mail item, linking it to a restore run and a user, with its
 * labels and references to stored content and metadata.
 */
using System.Collections.Generic;

namespace mireza.Migration.Google.RestoreBackup.Models
{
    public class BackupMailItem
    {
        public string Id { get; set; }
        public string RestoreId { get; set; }
        public string UserId { get; set; }
        public string MailItemId { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is non-null until a caller assigns null.
        /// </summary>
        public List<string> Labels { get; set; } = new List<string>();
        public string BlobReference { get; set; }
        public string MetadataReference { get; set; }
    }
}
