/*
 * Attachment data for an item: its file name, an inline flag, the raw bytes, an id and a
 * MessageType. None of the fields has an initializer, so Content and the strings stay null until
 * they are set.
 */
namespace mireza.Migration.Core
{
    public class ItemAttachment
    {
        public ItemAttachment() { }

        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        private bool isInline;
        public bool IsInline
        {
            get { return isInline; }
            set { isInline = value; }
        }

        /// <summary>
        /// The getter returns the stored array itself, so changes a caller makes to that array show
        /// up in this attachment.
        /// </summary>
        private byte[] content;
        public byte[] Content
        {
            get { return content; }
            set { content = value; }
        }

        private string id;
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        private MessageType messageType;
        public MessageType MessageType
        {
            get { return this.messageType; }
            set { this.messageType = value; }
        }
    }
}
