/*
 * Lists folder selections numbered 0 to 15 by position, with All at 0 as the default. The first
 * nine carry display text in Description attributes; the spam, trash and chat options do not.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum MigrationFolders
    {
        [Description("All Folders")] All,

        [Description("Specified Only")] SpecifiedOnly,

        [Description("Inbox")] InboxOnly,

        [Description("All except Inbox")] NoInbox,

        [Description("Sent Items")] SentOnly,

        [Description("All except Sent Items")] NoSent,

        [Description("Inbox and Sent Items")] InboxAndSent,

        [Description("All except Inbox and Sent Items ")] NoInboxAndSent,

        [Description("All except Deleted Items")] NoDeleted,

        SpamOnly,
        TrashOnly,
        SpamAndTrash,
        IncludeSpam,
        IncludeTrash,
        IncludeSpamAndTrash,
        ExcludeChat
    }
}
