/*
 * Holds the string keys that the context factories use as PowerShell parameter names, plus one
 * script text that the executor can run before any loaded script. Each key is passed unchanged to
 * AddParameter, so it must match a parameter of the called function. PowerShell binds parameter
 * names case-insensitively, so the mixed casing here (Uri and AdminEmail next to adminDomain)
 * still binds.
 */
namespace mireza.Migration.PowerShell
{
    /// <summary>
    /// PowerShell PSConstants
    /// </summary>
    public static class PowerShellConstants
    {
        /// <summary>
        /// Added as the first script when a context sets SetExecutionPolicyUnrestricted. The -Scope
        /// process switch limits the Bypass policy to the session that runs it, so no machine or
        /// user policy changes.
        /// </summary>
        public const string SetExecutionPolicy = "Set-ExecutionPolicy Bypass -Scope process";

        public const string AppId = "appId";
        public const string CertificateBase64String = "certificateBase64String";
        public const string CertificatePassword = "certificatePassword";
        
        public const string UserGivenName = "userGivenName";
        public const string UserFamilyName = "userFamilyName";
        public const string UserType = "userType";
        public const string UserPassword = "userPassword";

        public const string AdminEmail = "AdminEmail";
        public const string AdminPassword = "AdminPassword";
        public const string AdminDomain = "adminDomain";
        public const string UserImportName = "userImportName";

        public const string Organization = "organization";

        public const string Uri = "Uri";
        public const string Username = "username";
        public const string Password = "password";

        public const string CertificateFolder = "certificateFolder";
        /// <summary>
        /// The executor masks a value in its trace log when the lowercased key contains password,
        /// token or secret. So AdminPassword, certPassword and token are hidden, while
        /// certificateBase64String and appId are logged as given.
        /// </summary>
        public const string AccessToken = "token";
        public const string CertificateName =  "certificateName";
        public const string CertPassword = "certPassword";
        public const string AppName = "appName";
        public const string RedirectUris = "redirectUris";
        public const string AzureEnvironment = "azureEnvironment";
        public const string TenantId = "tenantId";

        public const string Domain = "domain";
        public const string Name = "name";

        public const string IpAddresses = "ipAddresses";
        public const string InstallerUrl = "installerUrl";
        public const string Admin = "admin";
        public const string UserExportName = "userExportName";
        public const string O365SubscriptionSku = "o365SubscriptionSku";
        public const string O365Location = "o365Location";
        public const string PsUrl = "psUrl";
        public const string AdminHostName = "adminHostName";
        public const string ObjectId = "objectId";
        public const string ValidateSSLCertificates = "validateSSLCertificates";
        public const string AdminSharepointUrl = "adminSharepointUrl";
    }
}
