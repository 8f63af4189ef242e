/*
 * Lists address book sync choices numbered 0 to 4 by position, and only the first three carry
 * display text. Both is 2, a member of its own, not the bitwise combination of Profiles (0) and
 * SharedContacts (1).
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum SystemAddressBookSyncType
    {
        [Description("Domain Profiles")] Profiles,
        [Description("Shared Contacts")] SharedContacts,
        [Description("Domain Profiles and Shared Contacts")] Both,
        None,
        Normal
    }
}
