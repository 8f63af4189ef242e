/*
 * Records whether one user's drive is enabled and allowed to share externally. It is stored under
 * the domain name with "_status" appended and keyed by the user's email, giving one record per
 * user in each domain.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalDriveUserStatus : InternalBase
    {
        public InternalDriveUserStatus(Configuration configuration, string domain, string userEmail) : base(configuration, domain+"_status")
        {
            _id = userEmail;
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                this._isEnabled = value;
            }
        }

        private bool _isAllowedToShareExternally;

        public bool IsAllowedToShareExternally
        {
            get
            {
                return this._isAllowedToShareExternally;
            }
            set
            {
                this._isAllowedToShareExternally = value;
            }
        }

        /// <summary>
        /// Always calls the base's Save with true instead of the base's parameterless Save.
        /// </summary>
        public override bool Save()
        {
            return base.Save(true);
        }
    }
}
