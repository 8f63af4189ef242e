namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum AddressBookMigration
    {
        AddressBookUsers,
        FrequentPublicContactsSystemAddressBook,
        FrequentRecipientsAndDocReferences,
        Mails,
        MailsAndMailContacts,
        MailsAndOnlineContacts,
        MailsAndOnlineContactsOnlineAddressBook,
        NoMails,
        NoMailsOnlineContacts,
        NoMailsOnlineContactsOnlineAddressBook,
        PersonalAddressBooks,
        PersonalAddressBooksAndFrequent,
        PersonalAddressBooksPublicFolders,
        PersonalAndPublicAddressBooks,
        PersonalFrequent,
        SystemAddressBook
    }
}
