using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.EnvironmentScan.MailScan
{
    /// <summary>
    /// Gmail system label ids, stored upper-case.
    /// </summary>
    public class GmailReservedFolderService : Core.EnvironmentScan.MailScan.IReservedFolderService
    {
        // note the "Deleted Items" folder is not part of the folder list. This seems to not be useful in
        // migrations as the content are throw away items and regular deleted items are excluded from migrations.
        //reference: https://stackoverflow.com/questions/22405833/what-folders-to-exclude-when-syncing-from-imap-gmail-account
        // https://developers.google.com/gmail/api/guides/labels
        private readonly HashSet<string> reservedFolderNameSet = new HashSet<string>()
        {
             "INBOX",
            "SENT",
            "TRASH",
            "SPAM",
            "CHAT",
            "DRAFT",
            "CATEGORY_FORUMS",
            "CATEGORY_PERSONAL",
            "CATEGORY_PROMOTIONS",
            "CATEGORY_UPDATES",
            "CATEGORY_SOCIAL"
        };
        
        public GmailReservedFolderService()
        {
        }

        /// <summary>
        /// Comparison is case-insensitive through upper-casing; a null name throws
        /// NullReferenceException.
        /// </summary>
        public bool IsReservedFolderName(string folderName) { return this.reservedFolderNameSet.Contains(folderName.ToUpperInvariant()); }

        
        public IList<string> GetReservedFolders()
        {
            // Returns a new copy each time, so callers cannot change the set.
            return this.reservedFolderNameSet.ToList();
        }
    }
}
