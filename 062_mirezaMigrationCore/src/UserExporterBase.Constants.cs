namespace mireza.Migration.Core
{
    /// <summary>
    /// Default names of the special folders of a mailbox (English Outlook names), which exporters
    /// use where the source does not give its own. The *_NAME of an item type is its folder name,
    /// the plural *S_NAME its Outlook container class and *_DISPLAY_NAME the name shown to the user;
    /// all of them differ, as the PST exporter keys them in one dictionary.
    /// </summary>
    public abstract partial class UserExporterBase
    {
        public const string DEFAULT_INBOX_NAME = "Inbox";
        public const string DEFAULT_DRAFTS_NAME = "Drafts";
        public const string DEFAULT_SENT_NAME = "Sent Items";
        public const string DEFAULT_DELETED_NAME = "Deleted Items";
        public const string DEFAULT_JUNK_NAME = "Junk E-mail";
        public const string DEFAULT_RSS_NAME = "RSS Feeds";
        public const string DEFAULT_CALENDAR_NAME = "Calendar";
        public const string DEFAULT_CONTACT_NAME = "Contacts";
        public const string DEFAULT_TASK_NAME = "Tasks";
        public const string DEFAULT_NOTE_NAME = "Notes";

        public const string DEFAULT_NOTES_NAME = "IPF.StickyNote";
        public const string DEFAULT_TASKS_NAME = "IPF.Task";
        public const string DEFAULT_CONTACTS_NAME = "IPF.Contact";

        public const string DEFAULT_NOTES_DISPLAY_NAME = "My Notes";
        public const string DEFAULT_TASKS_DISPLAY_NAME = "My Tasks";
        public const string DEFAULT_CONTACTS_DISPLAY_NAME = "My Contacts";
        public const string DEFAULT_CALENDAR_DISPLAY_NAME = "My Calendar";
    }
}
