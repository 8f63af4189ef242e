/*
 * Mutable holder for Teams context identifiers. It has eight string properties, each a plain get
 * and set over its own private field, with no validation, conversion or change notification. Every
 * value starts as null, so a caller must handle null for any property that has not been assigned.
 */
namespace mireza.Migration.SharePoint
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/Microsoft-Teams/platform/bots/how-to/authentication/bot-sso-graph-api
    /// </summary>
    public class TeamsContextHeader
    {
        /// <summary>
        /// Each field is read and written only by its matching property, so a read returns the last
        /// value assigned or null.
        /// </summary>
        private string _senderId;
        private string _aadGroupId;
        private string _threadId;
        private string _messageId;
        private string _parentMessageId;
        private string _tenantId;
        private string _threadType;
        private string _correlationVector;

        /// <summary>
        /// Performs no initialisation; every field stays null until its setter runs.
        /// </summary>
        public TeamsContextHeader()
        {
        }

        public string SenderId
        {
            get
            {
                return _senderId;
            }

            // Stores the value exactly as given, including null or empty strings.
            set
            {
                _senderId = value;
            }
        }

        public string AadGroupId
        {
            get
            {
                return _aadGroupId;
            }

            set
            {
                _aadGroupId = value;
            }
        }

        public string ThreadId
        {
            get
            {
                return _threadId;
            }

            set
            {
                _threadId = value;
            }
        }

        public string MessageId
        {
            get
            {
                return _messageId;
            }

            set
            {
                _messageId = value;
            }
        }

        public string ParentMessageId
        {
            get
            {
                return _parentMessageId;
            }

            set
            {
                _parentMessageId = value;
            }
        }

        public string TenantId
        {
            get
            {
                return _tenantId;
            }

            set
            {
                _tenantId = value;
            }
        }

        public string ThreadType
        {
            get
            {
                return _threadType;
            }

            set
            {
                _threadType = value;
            }
        }

        public string CorrelationVector
        {
            get
            {
                return _correlationVector;
            }

            set
            {
                _correlationVector = value;
            }
        }
    }
}
