namespace PoweredBy.TestConnectionService.TestConnection
{
    /// <summary>
    /// Resource keys the Dropbox test connection hands to GetLocalizationResource (the same keys
    /// the other test connections pass as literals).
    /// </summary>
    internal static class Strings
    {
        public const string MigrationsServices_Dropbox_DisplayName = nameof(MigrationsServices_Dropbox_DisplayName);
        public const string MigrationsServices_DropboxNoServiceSetting_DisplayName = nameof(MigrationsServices_DropboxNoServiceSetting_DisplayName);
        public const string MigrationsServices_DropboxNoServiceTest_DisplayName = nameof(MigrationsServices_DropboxNoServiceTest_DisplayName);
        public const string TestConnection_TestDropboxService_Description = nameof(TestConnection_TestDropboxService_Description);
        public const string TestConnection_TestDropboxServiceUser_Description = nameof(TestConnection_TestDropboxServiceUser_Description);
        public const string TestConnection_Preferences_DisplayName = nameof(TestConnection_Preferences_DisplayName);
    }

    /// <summary>
    /// Texts of the Office 365 MFA test connection, shown as test names and error messages.
    /// </summary>
    internal static class ApplicationText
    {
        public const string Test_User_Display = "Test user connection";
        public const string Test_Group_Display = "Test group connection";
        public const string Test_SharePoint_Connection = "SharePoint connection";
        public const string Test_Group_Connection = "group connection";
        public const string MFA_Tenant_With_Secret_Invalid_Description = "The tenant with an application secret is not valid for the {0}.";
        public const string MFA_Tenant_Invalid_For_Group_Description = "The tenant is not valid for the {0} of groups.";
        public const string Error_Invalid_Grant_User = "The user's grant is invalid or has expired: sign in again.";
        public const string Error_Invalid_Grant_Admin = "The administrator's grant for the {0} is invalid or has expired: sign in again.";
    }
}
