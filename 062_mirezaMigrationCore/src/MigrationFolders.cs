using System.ComponentModel;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Description text is shown to users. Values follow declaration order.
    /// </summary>
    public enum MigrationFolders
    {
        [Description("All Folders")] All,

        [Description("Specified Only")] SpecifiedOnly,

        [Description("Inbox")] InboxOnly,

        [Description("All except Inbox")] NoInbox,

        [Description("Sent Items")] SentOnly,

        [Description("All except Sent Items")] NoSent,

        [Description("Inbox and Sent Items")] InboxAndSent,

        /// <summary>
        /// The description ends with a trailing space.
        /// </summary>
        [Description("All except Inbox and Sent Items ")] NoInboxAndSent,

        [Description("All except Deleted Items")] NoDeleted,

        /// <summary>
        /// Choices of the mail archive (mbox/Vault) export, which tells special folders by the
        /// archive's own folder names.
        /// </summary>
        [Description("All except Drafts and Junk")] DefaultAllExceptDraftJunk,
        [Description("Sent Items and Drafts")] DefaultSentMailDraftsFolders,
        [Description("Drafts")] DefaultDraftsOnly,
        [Description("Junk")] DefaultJunkOnly,
        [Description("All except Junk")] DefaultExcludingJunkFolderOnly,
        SpamOnly,
        TrashOnly,
        SpamAndTrash,
        IncludeSpam,
        IncludeTrash,
        IncludeSpamAndTrash,
        ExcludeChat
    }
}
