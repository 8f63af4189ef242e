namespace mireza.Migration.Google
{
    /// <summary>
    /// Mail header names (RFC 5322 and common extensions) and Gmail addresses the Gmail export reads.
    /// </summary>
    public static class MailConstants
    {
        public const string HEADER_MESSAGEID = "Message-ID";
        public const string HEADER_FROM = "From";
        public const string HEADER_TO = "To";
        public const string HEADER_SUBJECT = "Subject";
        public const string DATE = "Date";
        public const string HEADER_THREADTOPIC = "Thread-Topic";
        public const string HEADER_ARCHIVEDAT = "Archived-At";
        public const string HEADER_AUTHRESULTS = "Authentication-Results";

        /// <summary>Subject prefix of a chat thread saved as mail.</summary>
        public const string CHAT_THREAD_PREFIX = "Chat: ";

        /// <summary>Raw (RFC 822) form of one message: {0} = user, {1} = message id.</summary>
        public const string EXPORT_URL = "https://gmail.googleapis.com/gmail/v1/users/{0}/messages/{1}?format=raw";
    }
}
