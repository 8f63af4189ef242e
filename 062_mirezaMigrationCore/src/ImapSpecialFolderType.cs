/*
 * Lists special IMAP folder roles; None is 0 and so the default value.
 */
namespace mireza.Migration.Core
{
    public enum ImapSpecialFolderType
    {
        None,
        Inbox,
        SentItems,
        Drafts,
        Junk,
        Deleted,
        Archive,
        Flagged,
        All
    }
}
