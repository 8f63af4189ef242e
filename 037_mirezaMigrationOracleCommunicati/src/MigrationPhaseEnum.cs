namespace mireza.Migration.Oracle.Communications
{
    /// <summary>
    /// The status texts that the Oracle Communications export shows for each of its phases.
    /// </summary>
    internal static class MigrationPhaseEnum
    {
        internal const string ExportContacts = "Exporting Contacts";
        internal const string ExportCalendar = "Exporting Calendar";
        internal const string ExportMail = "Exporting Mail";
    }

    /// <summary>
    /// The kind of address book a vCard came from, stored in InternalContact.Type.
    /// </summary>
    internal enum InternalAddressType
    {
        Work = 0,
        Home = 1
    }
}
