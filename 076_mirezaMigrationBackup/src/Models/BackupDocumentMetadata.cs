/*
 * Metadata for one backed-up document: title, sharing entries, file details and parent folders.
 * String and list members start empty rather than null, and FileSize starts at 0.
 */
using mireza.Migration.Core;
using System.Collections.Generic;

namespace mireza.Migration.Backup.Models
{
    public sealed class BackupDocumentMetadata
    {
        public string Title { get; set; }
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public List<AclItem> AclList { get; set; } = new List<AclItem>();
        public string MimeType { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public long FileSize { get; set; } = 0;
        public string SourceMd5Hash { get; set; } = string.Empty;
        public bool IsStarred { get; set; }
        public bool WritersCanInvite { get; set; }
        public string Extension { get; set; } = string.Empty;
        public List<string> ParentFolders { get; set; } = new List<string>();
    }
}
