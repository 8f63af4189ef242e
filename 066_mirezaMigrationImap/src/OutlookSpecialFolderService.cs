using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Imap
{
    /// <summary>
    /// The special folder names of Outlook.com mailboxes over IMAP.
    /// </summary>
    internal sealed class OutlookSpecialFolderService : IImapSpecialFolderService
    {
        public Dictionary<ImapSpecialFolderType, string> GetMappings() => new Dictionary<ImapSpecialFolderType, string>
        {
            {ImapSpecialFolderType.Inbox, "Inbox"},
            {ImapSpecialFolderType.Drafts, "Drafts"},
            {ImapSpecialFolderType.SentItems, "Sent"},
            {ImapSpecialFolderType.Deleted, "Deleted"},
            {ImapSpecialFolderType.Junk, "Junk"}
        };
    }
}
