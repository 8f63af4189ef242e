/*
 * Supplies the fixed mapping from four special folder kinds to the lowercase Gmail IMAP folder
 * names used for them, building a new dictionary on each call.
 */
using System.Collections.Generic;
using mireza.Migration.Core;


namespace mireza.Migration.Google.Export
{
    public class GMailImapSpecialFolderService : IImapSpecialFolderService
    {
        public Dictionary<ImapSpecialFolderType, string> GetMappings()
        {
            // A fresh dictionary is returned each time, so a caller may change its copy without
            // affecting later calls.
            return new Dictionary<ImapSpecialFolderType, string>
            {
                { ImapSpecialFolderType.Inbox, "inbox" },
                { ImapSpecialFolderType.Deleted, "trash" },
                { ImapSpecialFolderType.Junk, "spam" },
                { ImapSpecialFolderType.Flagged, "flagged" }
            };
        }
    }
}
