/*
 * Address book sync target: domain profiles, shared contacts, or both.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum SystemAddressBookSyncType
    {
        [Description("Domain Profiles")]
        Profiles,
        [Description("Shared Contacts")]
        SharedContacts,
        [Description("Domain Profiles and Shared Contacts")]
        Both,
    }
}
