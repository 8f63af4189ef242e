namespace mireza.Migration.Core
{
    /// <summary>
    /// One attached file of an exported chat message.
    /// </summary>
    public class ChatAttachment
    {
        /// <summary>
        /// File ID to use as an attachment.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Name of the attached file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Content type of the attachment.
        /// </summary>
        public string ContentType { get; set; }
    }
}
