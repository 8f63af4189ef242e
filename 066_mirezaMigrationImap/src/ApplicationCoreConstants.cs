namespace mireza.Migration.Imap
{
    /// <summary>
    /// LIST arguments of the Gmail mail scan: no reference name, and the mailboxes under Gmail's
    /// own (not selectable) "[Gmail]" folder, among which "All Mail" holds every message.
    /// </summary>
    internal static class ApplicationCoreConstants
    {
        public const string REFERENCE_NAME = "";

        public const string MAILBOX_NAME_UNSELECTABLE_QUERY = "[Gmail]/%";
    }
}
