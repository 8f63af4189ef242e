/*
 * Lists the kinds of Exchange folder, keeping well-known folders such as Inbox, Deleted Items and
 * Sent Items apart from their subfolders, public folders and anything else.
 */
namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    /// <summary>
    /// Represents an Exchange folder type
    /// </summary>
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
        Other
    }
}
