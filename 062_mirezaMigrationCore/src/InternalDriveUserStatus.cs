/*
 * Stores per-user flags for whether a user is enabled and may share externally, persisted through
 * InternalBase. The configuring constructor keys the store by the domain plus "_driveuserstatuses"
 * and uses the user's email as Id. Records are therefore told apart by email within each domain's
 * store. Save only delegates to the base.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalDriveUserStatus : InternalBase
    {
        #region Members
        bool isEnabled;
        bool isAllowedToShareExternally;
        #endregion Members

        #region Constructors

        /// <summary>
        /// Leaves Id unset, unlike the configuring constructor, which assigns the email.
        /// </summary>
        public InternalDriveUserStatus() : base()
        {
        }


        public InternalDriveUserStatus(Configuration configuration, string domain, string userEmail)
            : base(configuration, domain + "_driveuserstatuses")
        {
            Id = userEmail;
        }

        #endregion Constructors

        #region Properties
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public bool IsAllowedToShareExternally
        {
            get { return isAllowedToShareExternally; }
            set { isAllowedToShareExternally = value; }
        }

        #endregion Properties

        public override bool Save()
        {
            return base.Save();
        }
    }
}
