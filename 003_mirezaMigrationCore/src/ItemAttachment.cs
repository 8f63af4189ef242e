/*
 * Holds one attachment's file name, inline flag, raw bytes, id and message type as plain data. The
 * constructor sets nothing, so every field stays null, false or default until assigned.
 */
namespace mireza.Migration.Core
{
    public class ItemAttachment
    {
        private string _fileName;
        private bool _isInline;
        private byte[] _content;
        private string _id;
        private MessageType _messageType;

        public ItemAttachment()
        {
        }
        
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
            }
        }

        public bool IsInline
        {
            get { return _isInline; }
            set
            {
                _isInline = value;
            }
        }

        public byte[] Content
        {
            get { return _content; }
            set
            {
                // Stores the array reference that is passed in. Later changes to that array show
                // through Content, and the getter hands back that same array.
                _content = value;
            }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public MessageType MessageType
        {
            get { return _messageType; }
            set
            {
                _messageType = value;
            }
        }
    }
}
