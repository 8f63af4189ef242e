/*
 * Holds one backed-up mail item's identifiers, its label list and references to its stored content
 * and metadata; Labels starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace mireza.Migration.Backup.Models
{
    public sealed class BackupMailItem
    {
        public string Id { get; set; }
        public string RestoreId { get; set; }
        public string UserId { get; set; }
        public string MailItemId { get; set; }
        public List<string> Labels { get; set; } = new List<string>();
        public string BlobReference { get; set; }
        public string MetadataReference { get; set; }
    }
}
