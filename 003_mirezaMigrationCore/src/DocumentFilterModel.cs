using System;

namespace mireza.Migration.Core
{

    /// <summary>
    /// Document model to be used for filtering purpose
    /// </summary>
    public class DocumentFilterModel
    {
        /// <summary>
        /// Message id of the document
        /// </summary>
        public string MessageId { get; set; }
        /// <summary>
        /// User Id of the document
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// Flag to indicate if it is a folder being migrated or not
        /// </summary>
        public bool IsFolder { get; set; }
        /// <summary>
        /// Title of document
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Document's file extension
        /// </summary>
        public string Extension { get; set; }
        /// <summary>
        /// Document's MIME type
        /// </summary>
        public string MimeType { get; set; }
        /// <summary>
        /// Document's last modified time
        /// </summary>
        public DateTime LastModified { get; set; }
        /// <summary>
        /// Document's created time
        /// </summary>
        public DateTime Created { get; set; }
    }
}
