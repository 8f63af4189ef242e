/// <summary>
/// Classifies an exported folder by role, such as inbox, sent items, deleted items or main
/// calendar, with fixed numeric values; the exporter uses it to filter mail folders and pick
/// calendar folders.
/// </summary>
internal enum MailFolderKind
{
    PersonalMail = 0,
    InboxMail = 1,
    CalendarMain = 2,
    Calendar = 3,
    Contacts = 4,
    SentItems = 5,
    DeletedItems = 6,
    Root = 7,
    Unknown = 8,
    Tasks = 9,
}
