/*
 * One mail-scan error message; GetMailResultStats selects these by UserId and counts their
 * UserLevelError flag.
 */
using mireza.Common;

namespace mireza.Migration.Core.EnvironmentScan.Statistics.Mail
{
    public class EmailScanErrorEntity : EnvironmentScanInternalBase
    {
        public EmailScanErrorEntity() : base()
        {
        }

        /// <summary>
        /// userId goes to the base constructor and id becomes Id.
        /// </summary>
        public EmailScanErrorEntity(Configuration configuration, string id, string userId, mireza.Common.IDbAccess dbAccess = null) : base(configuration, userId, dbAccess)
        {
            Id = id;
        }

        public string Message { get; set; }
    }
}
