/*
 * Enumerations that classify scanned Exchange folders by their place in the mailbox hierarchy and
 * by the kind of content they hold, each ending with an Other member.
 */
using mireza.Migration.Core;
using NLog;


namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    public enum ExchangeFolderType
    {
        Inbox,
        SubFolderOfInbox,
        Archive,           
        DeletedItems,
        SubFolderOfDeletedItems,           
        Junk,
        Root,
        Drafts,
        SentItems,
        SubFolderOfSentItems,
        PublicFolder,
        Other,
    }

    public enum ExchangeFolderClass
    {
        Email,
        Calendar,
        Task,
        Contact,
        StickyNote,
        Other
    }
}
