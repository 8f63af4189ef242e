/*
 * Lists kinds of stored data numbered 0 to 12 by position, from None to the last member; None is
 * the default.
 */
namespace mireza.Migration.Core
{
    public enum StorageObjectType
    {
        None,
        Users,
        Documents,
        Mail,
        Calendars,
        Appointments,
        Notes,
        Tasks,
        Contacts,
        AddressBooks,
        Groups,
        GroupMembers,
        GoogleChat
    }
}
