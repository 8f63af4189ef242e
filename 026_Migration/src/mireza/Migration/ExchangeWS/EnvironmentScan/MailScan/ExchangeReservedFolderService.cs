/*
 * Recognizes reserved mail folder names by upper-casing the input and looking it up in a fixed
 * set, so "Sent Items" matches. A null name throws.
 */
using mireza.Migration.Core.EnvironmentScan.MailScan;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan
{
    public class ExchangeReservedFolderService : IReservedFolderService
    {
        private readonly HashSet<string> reservedNames = new HashSet<string>(new string[] { "INBOX","SENT","SENT ITEMS","OUTBOX","OUTGOING","OUTLOOK SEARCH FOLDERS","DRAFTS","TRASH","DELETED ITEMS","DELETED","SYNC ISSUES","FOLDER_INTERNAL_DATA","SYSTEM"});

        public bool IsReservedFolderName(string folderName)
        {
            return this.reservedNames.Contains(folderName.ToUpperInvariant());
        }

        public IList<string> GetReservedFolders()
        {
            // Returns a new list on every call, so callers cannot change the set.
            return reservedNames.ToList();
        }
    }
}
