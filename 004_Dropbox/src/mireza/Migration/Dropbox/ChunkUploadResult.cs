using Dropbox.Api.Files;
using mireza.Migration.Core;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Maintains information during folder chunk upload
    /// </summary>
    public class ChunkUploadResult
    {
        /// <summary>
        /// Google drive document id 
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Original uri location for creating shared folders
        /// </summary>
        public string OriginalUriLocation { get; set; }

        /// <summary>
        /// Source file path in the zip
        /// </summary>
        public string OriginalLocation { get; set; }

        /// <summary>
        /// File name
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Size of the file
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// ACL information from zip
        /// </summary>
        public List<AclItem> Acls { get; set; }

        /// <summary>
        /// Upload session's finish argument
        /// </summary>
        public UploadSessionFinishArg UploadSessionFinishArg { get; set; }

        /// <summary>
        /// Chunk upload retry attempt
        /// </summary>
        public int RetryAttempt { get; set; }
    }
}
