/*
 * Holds the authentication settings for one side of a migration, export or import, copied from the
 * shared configuration. The two-argument constructor picks the side and fills each setting from
 * that side's configuration fields. The parameterless constructor leaves everything unset for
 * callers to assign. ExchangeDomain reduces ExchangeUri to its scheme and host, dropping any path
 * and port.
 */
using System;

namespace mireza.Migration.Core.OAuth.Microsoft
{
    public class AuthenticatedServiceConfiguration
    {
        #region Constructor

        public AuthenticatedServiceConfiguration()
        {
        }

        public AuthenticatedServiceConfiguration(Configuration configuration, bool isExport)
        {
            this.Configuration = configuration;

            // Each side reads its own set of configuration fields; export uses the fields ending
            // in Export.
            if (isExport)
            {
                SetExportConfig(configuration);
            }
            else
            {
                SetImportConfig(configuration);
            }
        }

        #endregion Constructor

        #region Property

        public Configuration Configuration { get; set; }

        public bool UseModernAuthentication { get; set; }

        public string AppId { get; set; }

        public string CertificatePath { get; set; }

        public string CertificatePassword { get; set; }

        public Uri ExchangeUri { get; set; }

        /// <summary>
        /// Get first part of Uri to be used as scope when querying with Azure Token
        /// </summary>
        public string ExchangeDomain => ExchangeUri != null ? $"{ExchangeUri.Scheme}://{ExchangeUri.Host}" : null;

        public string Domain { get; set; }

        public string AdminEmail { get; set; }

        public bool AnchorMailbox { get; set; }

        #endregion Property

        private void SetImportConfig(Configuration configuration)
        {
            // Modern authentication is on only when the import method equals Modern; any other
            // method leaves it false.
            UseModernAuthentication = configuration.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.Modern;

            AppId = configuration.MicrosoftGraphClientId;

            CertificatePath = configuration.MicrosoftGraphPfxCertificatePath;

            CertificatePassword = configuration.MicrosoftGraphPfxCertificatePassword;

            Domain = configuration.ExchangeWsDomainName;

            AdminEmail = configuration.ExchangeWsAdminName;

            AnchorMailbox = configuration.ExchangeWsAnchorMailbox;
        }

        private void SetExportConfig(Configuration configuration)
        {
            UseModernAuthentication = configuration.ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.Modern;

            AppId = configuration.MicrosoftGraphClientIdExport;

            CertificatePath = configuration.MicrosoftGraphPfxCertificatePathExport;

            CertificatePassword = configuration.MicrosoftGraphPfxCertificatePasswordExport;

            Domain = configuration.ExchangeWsDomainNameExport;

            AdminEmail = configuration.ExchangeWsAdminNameExport;

            AnchorMailbox = configuration.ExchangeWsAnchorMailboxExport;
        }
    }
}
