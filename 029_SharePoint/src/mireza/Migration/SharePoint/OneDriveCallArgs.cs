using System;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Authentication;

namespace mireza.Migration.SharePoint
{
    /// <summary>
    /// Holds the required arguments for a OneDrive cross geo call.
    /// </summary>
    public class OneDriveCallArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OneDriveCallArgs" /> class.
        /// </summary>
        /// <param name="configuration">The configuration to get the from.</param>
        /// <param name="isExport">
        /// if set to <c>true</c> the configuration to get the arguments should be the export
        /// configuration.
        /// </param>
        /// <param name="checkIsSharepointTestShouldRun">
        /// if set to <c>true</c> apply CheckSharePointAdminUrl logic (i.e. test access to OneDrive).
        /// </param>
        public OneDriveCallArgs(Configuration configuration, bool isExport, bool checkIsSharepointTestShouldRun = true)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            this.Configuration = configuration;
            // The authentication method is read even for on-premises SharePoint, though it is only
            // checked in the online branch.
            this.AuthenticationMethod = isExport ? configuration.ExchangeWsAuthenticationMethodExport : configuration.ExchangeWsAuthenticationMethod;
            this.IsExport = isExport;
            // Branches on the side picked by isExport, but the on-premises branch below always
            // reads the Export settings, even when isExport is false.
            this.IsSharePointOnPremise = configuration.IsSharePointOnPremise(isExport);
            if (this.IsSharePointOnPremise)
            {
                this.UserName = configuration.SharePointOnPremiseAdminNameExport;
                this.Password = configuration.SharePointOnPremiseAdminPasswordExport;
                this.Domain = configuration.SharePointOnPremiseDomainNameExport;

                // On-premises sign-in needs all three of user name, password and domain; an empty
                // one throws before any admin address, certificate or authentication method checks
                // run.
                ThrowIf.Argument.IsEmpty(this.UserName, "User name for on-premises SharePoint is not set.");
                ThrowIf.Argument.IsEmpty(this.Password, "Password for on-premises SharePoint is not set.");
                ThrowIf.Argument.IsEmpty(this.Domain, "Domain name for on-premises SharePoint is not set.");
            }
            else
            {
                // Each online value comes from the Export settings when isExport is true and from
                // the import settings otherwise, so both sides must be filled in separately.
                this.UserName = isExport ? configuration.ExchangeWsAdminNameExport : configuration.ExchangeWsAdminName;
                this.Password = isExport ? configuration.ExchangeWsAdminPasswordExport : configuration.ExchangeWsAdminPassword;
                this.AppPassword = isExport ? configuration.ExchangeWsAppPasswordExport : configuration.ExchangeWsAppPassword;
                this.Domain = isExport ? configuration.ExchangeWsDomainNameExport : configuration.ExchangeWsDomainName;
                this.SharePointAdminUrl = isExport ? configuration.SharePointAdminUrlExport : configuration.SharePointAdminUrl;
                
                this.ClientId = isExport ? configuration.MicrosoftGraphClientIdExport : configuration.MicrosoftGraphClientId;
                this.CertificatePath = isExport ? configuration.MicrosoftGraphPfxCertificatePathExport : configuration.MicrosoftGraphPfxCertificatePath;
                this.CertificatePassword = isExport ? configuration.MicrosoftGraphPfxCertificatePasswordExport : configuration.MicrosoftGraphPfxCertificatePassword;

                this.IsHybrid = isExport ? configuration.SharePointHybridExport : configuration.SharePointHybrid;

                // Set SharePointAdminUrl from UPN. Test is run only if CheckSharePointAdminUrl is enabled in config
                this.SharePointAdminUrl = checkIsSharepointTestShouldRun ? OneDriveHelper.GetCheckSharePointAdminUrl(this.Domain, this.IsHybrid, this.SharePointAdminUrl) : string.Empty;

                ThrowIf.Argument.IsEmpty(this.Domain, "Domain name is not set.");
                ThrowIf.Argument.IsEmpty(this.UserName, "Administrator name is not set.");
                ThrowIf.Argument.IsEmpty(this.Domain, "Domain name is not set.");

                // Check if we have AzureIAAppOnly
                if (this.AuthenticationMethod == ExchangeWSAuthenticationMethod.OAuthAppOnly)
                {
                    ThrowIf.Argument.IsEmpty(this.ClientId, "Client id is not set.");
                    // A missing certificate path raises a plain Exception rather than the argument
                    // exception thrown for the other missing values.
                    if (string.IsNullOrEmpty(this.CertificatePath))
                    {
                        // The certificate password is never checked, so an empty value is passed
                        // on as is.
                        throw new Exception("Certificate path is not set.");
                    }
                }
                else
                {
                    ThrowIf.Argument.IsEmpty(this.Password, "Password is not set.");
                }

                // The environment is resolved from the admin address as it stands after the
                // optional test above, so this call must stay after that assignment.
                this.AzureEnvironment = AuthenticationManager.GetAzureEnvironment(this.SharePointAdminUrl);
                if (this.AuthenticationMethod == ExchangeWSAuthenticationMethod.Basic)
                {
                    // Basic sign-in is accepted only when the admin address resolves to the
                    // Enterprise environment; every other environment is rejected here.
                    if (this.AzureEnvironment != AzureEnvironment.Enterprise)
                    {
                        throw new Exception("Basic authentication is not supported for Branded SharePoint Online");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is a hybrid system
        /// </summary>
        public bool IsHybrid { get; set; }

        /// <summary>
        /// Gets or sets the address of the SharePoint admin center.
        /// </summary>
        public string SharePointAdminUrl { get; set; }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public Configuration Configuration { get; }

        /// <summary>
        /// Gets the username.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password { get; }

        /// <summary>
        /// Gets the app password.
        /// </summary>
        public string AppPassword { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is export.
        /// </summary>
        public bool IsExport { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is on premise.
        /// </summary>
        public bool IsSharePointOnPremise { get; }

        /// <summary>
        /// Gets the azure environment.
        /// </summary>
        public AzureEnvironment AzureEnvironment { get; }

        /// <summary>
        /// Gets the authenticationMethod
        /// </summary>
        public ExchangeWSAuthenticationMethod AuthenticationMethod { get; }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        public string Domain { get; }

        /// <summary>
        /// Gets the certificate password
        /// </summary>
        public string CertificatePassword { get; }

        /// <summary>
        /// Gets the certificate path
        /// </summary>
        public string CertificatePath { get; }

        /// <summary>
        /// Gets the client id
        /// </summary>
        public string ClientId { get; }
    }
}
