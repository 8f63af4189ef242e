/*
 * Address-book contact entity whose Save passes the instance and the update flag straight to the
 * inherited data accessor and returns the accessor's result.
 */
using System.Data.SqlTypes;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalSystemAddressBookContact : InternalBase
    {
        public InternalSystemAddressBookContact(Configuration configuration, string userId) : base(configuration, userId)
        {

        }

        public bool Save(bool update)
        {
            return _dbAccess.Save(this, update);
        }

    }
}
