/*
 * One mailbox folder or label; GetMailResultStats turns each into an EmailScanFolder with its Id
 * as Key and its Name and flags copied.
 */
using mireza.Common;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.Mail
{
    public class EmailScanFolderEntity : InternalBase
    {
        public EmailScanFolderEntity() : base()
        {
        }

        /// <summary>
        /// userId goes to the base constructor and id becomes Id.
        /// </summary>
        public EmailScanFolderEntity(Configuration configuration, string id, string userId, mireza.Common.IDbAccess dbAccess = null) : base(configuration, userId, dbAccess)
        {
            Id = id;
        }
        public string Name { get; set; }
        public bool IsSubFolderOfInbox { get; set; }
        public bool IsReserved { get; set; }
        public bool IsShared { get; set; }
    }
}
