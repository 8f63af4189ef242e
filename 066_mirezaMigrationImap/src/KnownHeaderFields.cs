namespace mireza.Migration.Imap
{
    /// <summary>
    /// Names of the mail header fields the IMAP exporter reads or strips before a message is
    /// stored.
    /// </summary>
    internal static class KnownHeaderFields
    {
        public const string MessageId = "Message-ID";
        public const string ContentType = "Content-Type";
        public const string ContentTransferEncoding = "Content-Transfer-Encoding";
        public const string ContentDisposition = "Content-Disposition";
        public const string ContentEncoding = "Content-Encoding";

        /// <summary>The IMAP status header written into stored mailboxes; its value tells whether the message was read.</summary>
        public const string ImapXImapbase = "X-IMAPbase";

        /// <summary>The ImapXImapbase value of a read message.</summary>
        public const string ImapXImapbaseSeen = "Seen";

        public const string XLmsXmimeOlk = "X-MimeOLE";
        public const string XUidl = "X-UIDL";
        public const string XOriginalArrivalTime = "X-OriginalArrivalTime";
        public const string XStatus = "X-Status";
    }
}
