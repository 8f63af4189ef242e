/*
 * Models an address book contact tied to a user ID and configuration, which saves itself by
 * passing itself and the update flag to the inherited database accessor.
 */
namespace mireza.Migration.Core
{
    public class InternalSystemAddressBookContact : InternalBase
    {
        public InternalSystemAddressBookContact(
            Configuration configuration,
            string userId
        ) : base(configuration, userId)
        { }

        public bool Save(bool update)
        {
            return this._dbAccess.Save(this, update, null);
        }
    }
}
