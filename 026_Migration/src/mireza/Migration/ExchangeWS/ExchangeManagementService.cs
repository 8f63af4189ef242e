/*
 * Wraps one PowerShell executer bound to a single domain and forwards user listing, Azure AD
 * application creation and removal, and script-parameter generation to it. The executer is either
 * built by a factory from the domain or passed in directly, and in both cases Dispose disposes it.
 * The session flag starts as true in both constructors, and only GetUserList checks it. Setting
 * SessionInitialised to false therefore blocks user listing but leaves the Azure application calls
 * working.
 */
using System;
using System.Threading.Tasks;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.PowerShell;
using mireza.Migration.ExchangeWS.Credentials;

using NLog;
namespace mireza.Migration.ExchangeWS
{
    public class ExchangeManagementService : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger("ExchangeManagementService");

        /// <summary>
        /// Starts as true in both constructors and changes only through the public setter;
        /// GetUserList is its only reader besides the property.
        /// </summary>
        private bool sessionInitialised;

        private readonly IPowerShellExecuter _powerShellExecuter;
        private readonly string _domain;


        public bool SessionInitialised
        {
            get
            {
                return this.sessionInitialised;
            }

            set
            {
                this.sessionInitialised = value;
            }
        }

        /// <summary>
        /// The factory is checked before the domain, so when both are null the exception names the
        /// factory.
        /// </summary>
        public ExchangeManagementService(string domain, IPowerShellExecuterFactory powerShellExecuterFactory)
        {
            if (powerShellExecuterFactory == null)
            {
                throw new ArgumentNullException(nameof(powerShellExecuterFactory));
            }

            _domain = domain ?? throw new ArgumentNullException(nameof(domain));
            // The domain has already passed its null check here, so the factory never receives
            // null.
            _powerShellExecuter = powerShellExecuterFactory.BuildPowerShellExecuter(domain);

            this.sessionInitialised = true;

        }

        /// <summary>
        /// The service takes ownership of the passed executer, since Dispose disposes it.
        /// </summary>
        public ExchangeManagementService(string domain, IPowerShellExecuter powerShellExecuter)
        {
            _domain = domain ?? throw new ArgumentNullException(nameof(domain));
            _powerShellExecuter = powerShellExecuter ?? throw new ArgumentNullException(nameof(powerShellExecuter));
            this.sessionInitialised = true;
        }

        /// <summary>
        /// This disposes the executer whichever constructor supplied it, so a caller that shares an
        /// injected executer must not use it after this call.
        /// </summary>
        public void Dispose()
        {
            _powerShellExecuter.Dispose();
        }

        /// <summary>
        /// The source's mailboxes as users to migrate (export side), listed by the PowerShell
        /// executor of this domain.
        /// </summary>
        public System.Collections.Generic.List<UserConfiguration> GetUserList(Configuration configuration)
        {
            // This is the only operation guarded by the session flag.
            if (!this.sessionInitialised)
            {
                throw new ExchangeServerException("The Exchange management session is not initialised");
            }

            // The true argument is passed unchanged with the configuration, and the result list
            // comes straight from the executer.
            return _powerShellExecuter.GetUserListFlamingo(configuration, true);
        }

        /// <summary>
        /// Creates an Azure AD application
        /// </summary>
        public AzureAppResult CreateAzureAdApplication(Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null)
        {
            return _powerShellExecuter.CreateAzureAdApplication(configuration, isExport, graphToken, certificateFolder, appName);
        }


        /// <summary>
        /// Creates an Azure AD application with delegated permissions
        /// </summary>
        public AzureAppResultDelegated CreateAzureAdApplicationDelegated(Configuration configuration, string graphToken, bool isExport, string redirectUris, string appName = null)
        {
            return _powerShellExecuter.CreateAzureAdApplicationDelegated(configuration, graphToken, isExport, redirectUris, appName); ;
        }


        /// <summary>
        /// Remove an Azure AD application 
        /// </summary>
        public AzureAppResult RemoveAzureAdApplication(string appId, string appIdDelete, string tenantId, string clientSecret)
        {
            return _powerShellExecuter.RemoveAzureAdApplication(appId, appIdDelete, tenantId, clientSecret);
        }


        public CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport, Configuration configuration,
            string certificateFolder = null, string appName = null)
        {
            return _powerShellExecuter.GenerateCreateAzureApplicationScriptParams(isExport, configuration, certificateFolder, appName);
        }

        /// <summary>
        /// Awaits the token endpoint URI for the given value and keeps only its second path
        /// segment. For a path of /abc/oauth2/token, Uri.Segments is "/", "abc/", "oauth2/",
        /// "token", so this returns "abc/" with its trailing slash. A URI whose path is only "/"
        /// yields an empty string.
        /// </summary>
        private async Task<string> getTenantMapAsync(string v)
        {
            var uri = await new OAuthTokenGenerator().GetTokenEndpoint(v);
            return uri.Segments.Length > 1 ? uri.Segments[1] : string.Empty;
        }


        public CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport,
        Configuration configuration, string redirectUris, string appName = null)
        {
            return _powerShellExecuter.GenerateCreateAzureApplicationDelegatedScriptParams(isExport, configuration,
                redirectUris, appName);
        }
    }
}
