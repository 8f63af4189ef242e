/*
 * Persistable group record owned by a user, holding a name, an address book and a system group.
 * AddressBook and SystemGroup start empty while Name starts null. The constructor assigns no Id,
 * unlike the GUID-based types nearby.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class InternalGroup : InternalBase
    {
        string name;
        string addressBook = string.Empty;
        string systemGroup = string.Empty;

        public string AddressBook
        {
            get { return addressBook; }
            set { addressBook = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string SystemGroup
        {
            get { return systemGroup; }
            set { systemGroup = value; }
        }
        public InternalGroup(Configuration configuration, string userId) : base(configuration, userId)
        { }

    }
}
