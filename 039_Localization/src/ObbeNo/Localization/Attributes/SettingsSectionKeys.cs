namespace PoweredBy.Localization.Attributes
{
    /// <summary>
    /// Names of the sections that configuration settings are grouped under.
    /// </summary>
    public static class SettingsSectionKeys
    {
        public const string AccountDetails = "AccountDetails";
        public const string CalendarAppointments = "CalendarAppointments";
        public const string CalendarOptions = "CalendarOptions";
        public const string CalendarTimezone = "CalendarTimezone";
        public const string EmailOptions = "EmailOptions";
        public const string Office365Groups = "Office365Groups";
        public const string OneDriveBusinessSharePoint = "OneDriveBusinessSharePoint";
        public const string PublicFolderOptions = "PublicFolderOptions";
        public const string TransferSettings = "TransferSettings";
        public const string UserOptions = "UserOptions";
    }
}
