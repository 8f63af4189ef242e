/*
 * Supplies fixed special-folder names from string constants for inbox, drafts, sent, deleted and
 * junk; each GetMappings call returns a new dictionary the caller may change.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Imap;

internal sealed class DefaultSpecialFolderService : IImapSpecialFolderService
{
    public Dictionary<ImapSpecialFolderType, string> GetMappings() => new Dictionary<ImapSpecialFolderType, string>
    {
        {ImapSpecialFolderType.Inbox, StringConstants.Imap4InboxFolderName},
        {ImapSpecialFolderType.Drafts, StringConstants.Imap4DraftsFolderName},
        {ImapSpecialFolderType.SentItems, StringConstants.Imap4SentFolderName},
        {ImapSpecialFolderType.Deleted, StringConstants.Imap4TrashFolderName},
        {ImapSpecialFolderType.Junk, StringConstants.Imap4SpamFolderName}
    };
}
