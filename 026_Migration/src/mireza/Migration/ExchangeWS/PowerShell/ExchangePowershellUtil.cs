/*
 * Wraps an ExchangeManagementService so callers can create, remove and script Azure AD
 * applications through one injected dependency. Each method builds a new service from
 * configuration.ImportDomain and the stored executer factory, forwards its arguments, and disposes
 * the service when the call returns or throws. No state is kept between calls apart from the
 * factory, so the methods can be called in any order. The import domain is used whatever the
 * isExport flag says. A null configuration fails with NullReferenceException when ImportDomain is
 * read, before any service is created.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.PowerShell;

namespace mireza.Migration.ExchangeWS.PowerShell
{
    /// <summary>
    /// Includes usefull functions related with PowerShell.
    /// </summary>
    public class ExchangePowershellUtil : IExchangePowershellUtil
    {
        /// <summary>
        /// Handed unchanged to every ExchangeManagementService built here; this instance never
        /// disposes it.
        /// </summary>
        private readonly IPowerShellExecuterFactory _powerShellExecuterFactory;

        public ExchangePowershellUtil(IPowerShellExecuterFactory powerShellExecuterFactory)
        {

            // Checked once here, so the methods below can pass the factory on without checking it
            // again.
            _powerShellExecuterFactory = powerShellExecuterFactory ?? throw new ArgumentNullException("powerShellExecuterFactory");
        }
        /// <summary>
        /// Creates an Azure Application and return result: success or failed and reason.
        /// </summary>
        /// <param name="configuration">Configuration to create the Azure Application.</param>
        /// <param name="isExport">Is the configuration for an Export?</param>
        /// <param name="graphToken">Graph token to create the application.</param>
        /// <param name="certificateFolder">Certificate Folder</param>
        public AzureAppResult CreateAzureAdApplication(Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null)
        {
            // The using block disposes the service even if the call throws, so each operation
            // starts and ends its own PowerShell context.
            using (var management = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory))
            {
                return management.CreateAzureAdApplication(configuration, isExport, graphToken, certificateFolder, appName);
            }
        }

        public AzureAppResultDelegated CreateAzureAdApplicationDelegated(string graphToken, bool isExport, Configuration configuration, string redirectUris, string appName = null)
        {
            using (var management = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory))
            {
                // The service takes configuration first and graphToken second, the reverse of this
                // method's parameter order; keep the mapping aligned when changing either
                // signature.
                return management.CreateAzureAdApplicationDelegated(configuration, graphToken, isExport, redirectUris, appName);
            }
        }

        public AzureAppResult RemoveAzureAdApplication(Configuration configuration, string appId, string appIdDelete, string tenantId, string clientSecret)
        {
            using (var management = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory))
            {
                // Configuration only supplies the domain here; the app to delete and its
                // credentials come entirely from the string arguments.
                return management.RemoveAzureAdApplication(appId, appIdDelete, tenantId, clientSecret);
            }
        }

        public CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport, Configuration configuration, string certificateFolder = null, string appName = null)
        {
            using (var management = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory))
            {
                // Builds script parameters only, without running the creation, so callers can run
                // the script themselves.
                return management.GenerateCreateAzureApplicationScriptParams(isExport, configuration, certificateFolder, appName);
            }
        }

        public CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport, Configuration configuration, string redirectUris, string appName = null)
        {
            using (var management = new ExchangeManagementService(configuration.ImportDomain, _powerShellExecuterFactory))
            {
                return management.GenerateCreateAzureApplicationDelegatedScriptParams(isExport, configuration, redirectUris, appName);
            }
        }
    }
}
