/*
 * Runs PowerShell work against an Exchange tenant for one domain: listing mailboxes and groups as
 * migration users, and creating or removing Azure AD applications. Each scripted call builds a
 * context from the domain and credentials, runs it on a new PowerShellFunctionExecutor, and turns
 * script errors into a ScriptExecutionException; every such method logs a warning and rethrows.
 * The user list maps each returned PSObject to zero, one or two UserConfiguration entries,
 * depending on its type name and members. A per-domain executor is fetched in the constructor and
 * released by domain in Dispose, so instances should be disposed once their work is done.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.PowerShell;
using mireza.Migration.Core.StorageLocationManager;
using mireza.Migration.PowerShell.Scripts;
using Newtonsoft.Json;
using NLog;
using Pri.LongPath;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Text;

namespace mireza.Migration.PowerShell.Exchange
{
    /// <summary>
    /// PowershellExecuter helper
    /// </summary>
    public class ExchangePowerShellExecuter : IPowerShellExecuter, IDisposable
    {
        string _domain;
        /// <summary>
        /// Per-domain executor from PowerShellExecutorFactory, used only by SetExecutionPolicy,
        /// PipelineInvokeLegacy and PowerShellExecute; the function-based methods run through their
        /// own PowerShellFunctionExecutor instead.
        /// </summary>
        PowerShellExecuter _powerShellExecuter;
        private readonly IStorageLocationManager _storageLocationManager;

        /// <summary>
        /// Both arguments are required and a null throws ArgumentNullException; the executor is
        /// looked up by domain, and Dispose later releases it by that same domain.
        /// </summary>
        public ExchangePowerShellExecuter(IStorageLocationManager storageLocationManager, string domain)
        {
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            _domain = domain ?? throw new ArgumentNullException(nameof(domain));
            _powerShellExecuter = PowerShellExecutorFactory.GetSingleExecutor(domain);
        }

        private static readonly Logger _logger = LogManager.GetLogger("ExchangePowerShellExecuter");

        public void Dispose()
        {
            // Releases the executor by its domain key rather than through the held reference, so
            // _powerShellExecuter should not be used after this call.
            PowerShellExecutorFactory.DisposeSingleExecutor(_domain);
        }

        /// <summary>
        /// isExport chooses the export admin credentials, otherwise the import ones. A null script
        /// result gives an empty list, an unsuccessful run throws ScriptExecutionException with the
        /// errors joined by newlines, and any exception is logged and rethrown.
        /// </summary>
        public List<UserConfiguration> GetUserListFlamingo(Configuration configuration, bool isExport = true)
        {
            _logger.Debug("GetUserListFlamingo - isExport: {0}", isExport);

            PowerShellFunctionExecutor powerShellFunctionExecutor = new PowerShellFunctionExecutor();
            PowerShellFunctionContext powerShellFunctionContext = PowerShellFunctions.Contexts.GetUserList(
                _domain,
                isExport ? configuration.ExchangeWsAdminNameExport : configuration.ExchangeWsAdminName,
                isExport ? configuration.ExchangeWsAdminPasswordExport : configuration.ExchangeWsAdminPassword);

            try
            {
                var psFunctionResult = powerShellFunctionExecutor.Execute(powerShellFunctionContext);

                if (psFunctionResult.Success)
                {
                    if (psFunctionResult.Result != null)
                    {
                        _logger.Debug("psFunctionResult.Result.Count= {0}", psFunctionResult.Result.Count);

                        // TypeNames must be non-null here because the type dispatch reads
                        // TypeNames.FirstOrDefault, and Members is read by every builder.
                        var userConfigs = psFunctionResult.Result.Where(psObject => psObject != null && psObject.TypeNames != null && psObject.Members != null);

                        _logger.Debug("userConfigs count = {0}", userConfigs.Count());

                        // SelectMany flattens the zero to two entries each object yields, for
                        // example a group with a SharePoint site URL gives a mailbox entry plus a
                        // site entry.
                        return userConfigs.SelectMany(psObject => this.GeneratePersonalUserConfigurationByResult_O365Group_User_SharepointSite(configuration, psObject)).Where(userConfiguration => userConfiguration != null).ToList();
                    }
                    else
                    {
                        _logger.Debug("Script result is null");
                        return new List<UserConfiguration>();
                    }
                }

                string errors = string.Join(Environment.NewLine, psFunctionResult.Errors);
                throw new ScriptExecutionException("ErrorsOnGetUserList" + Environment.NewLine + errors);
            }
            catch (Exception ex)
            {
                _logger.Warn("Error on Get User List", ex.Message);
                // A bare throw keeps the original stack trace, including for the
                // ScriptExecutionException raised inside this try.
                throw;
            }
        }

        /// <summary>
        /// Certificate folder, name and a fresh password come from
        /// GenerateCreateAzureApplicationScriptParams; the script's last output object is taken as
        /// the new application id, and the result points at the .pfx file in that folder.
        /// </summary>
        public AzureAppResult CreateAzureAdApplication(Configuration configuration, bool isExport, string graphToken, string certificateFolder = null, string appName = null, int azureEnvironment = 0)
        {
            _logger.Debug("CreateAzureAdApplication =>");

            PowerShellFunctionExecutor powerShellFunctionExecutor = new PowerShellFunctionExecutor();

            var createAzureApplicationScriptParams = GenerateCreateAzureApplicationScriptParams(isExport, configuration, certificateFolder);

            // Create the context
            PowerShellFunctionContext powerShellFunctionContext = PowerShellFunctions.Contexts.CreateAzureAdApplication(
                _domain,
                graphToken,
                createAzureApplicationScriptParams.CertificateFolder,
                createAzureApplicationScriptParams.CertificateName,
                createAzureApplicationScriptParams.CertificatePassword,
                createAzureApplicationScriptParams.AppName,
                azureEnvironment);

            try
            {
                var result = powerShellFunctionExecutor.Execute(powerShellFunctionContext);

                // Any non-blank error line counts as failure even when Success is true, because a
                // script can write errors without throwing.
                if (!result.Success || result.Errors.ContainsNonNullOrWhiteSpace())
                {
                    // if the execution throws errors, but no exceptions
                    string errors = string.Join(Environment.NewLine, result.Errors);
                    throw new ScriptExecutionException("ErrorsOnCreateAzureApplication" + Environment.NewLine + errors);
                }

                string appId = result.Result?.LastOrDefault()?.ToString();

                // A script with no output leaves appId null, so this guard stops before a result
                // with no client id is built.
                ThrowIf.Argument.IsEmpty(appId, nameof(appId));

                return new AzureAppResult()
                {
                    ClientId = appId,
                    CertificatePath = Path.Combine(createAzureApplicationScriptParams.CertificateFolder, createAzureApplicationScriptParams.CertificateName + ".pfx"),
                    CertificatePassword = createAzureApplicationScriptParams.CertificatePassword,
                    ScriptResult = result.Success,
                };
            }
            catch (Exception ex)
            {
                _logger.Warn("Error on CreateAzureAdApplication", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates an Azure AD App on Delegated Type
        /// </summary>
        /// <param name="configuration">The configuration for the tenant</param>
        /// <param name="graphToken">The Graph Token</param>
        /// <param name="isExport">Indicates is it's Export, otherwise Import</param>
        /// <param name="redirectUris">The Redirect Uris in case of Delegated App Type</param>
        /// <param name="appName">The app name</param>
        /// <returns>The Azure AD App result</returns>
        public AzureAppResultDelegated CreateAzureAdApplicationDelegated(Configuration configuration, string graphToken, bool isExport, string redirectUris, string appName = null)
        {
            _logger.Debug("CreateAzureAdApplicationDelegated =>");

            PowerShellFunctionExecutor powerShellFunctionExecutor = new PowerShellFunctionExecutor();

            // The redirect URIs are checked here, before any script runs; a null or non-HTTPS
            // value throws instead of reaching PowerShell.
            var createAzureApplicationScriptParams = GenerateCreateAzureApplicationDelegatedScriptParams(isExport, configuration, redirectUris, appName);

            // Create the context
            PowerShellFunctionContext powerShellFunctionContext = PowerShellFunctions.Contexts.CreateAzureAdApplicationDelegated(
                _domain,
                createAzureApplicationScriptParams.RedirectUris,
                graphToken,
                createAzureApplicationScriptParams.AppName);

            try
            {
                var result = powerShellFunctionExecutor.Execute(powerShellFunctionContext);

                if (!result.Success || result.Errors.ContainsNonNullOrWhiteSpace())
                {
                    // if the execution throws errors, but no exceptions
                    string errors = string.Join(Environment.NewLine, result.Errors);
                    throw new ScriptExecutionException("ErrorOnCreateAzureApp" + Environment.NewLine + errors);
                }

                string appIdAndClientSecret = result.Result?.LastOrDefault()?.ToString();

                // The last output object carries both the client id and the secret in one string,
                // which the helper splits into the pair.
                var (appId, clientSecret) = PowerShellScriptHelper.ExtractClientIdSecret(appIdAndClientSecret);

                return new AzureAppResultDelegated()
                {
                    ClientId = appId,
                    ClientSecret = clientSecret,
                    ScriptResult = result.Success,
                };
            }
            catch (Exception ex)
            {
                _logger.Warn("Error on CreateAzureAdApplication", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes an Azure AD App
        /// </summary>
        /// <param name="appId">The app ID to be removed</param>
        /// <param name="appIdDelete">The other app id to be removed</param>
        /// <param name="tenantId">The tenand id</param>
        /// <param name="clientSecret">The client secret</param>
        /// <returns>The Azure AD App result</returns>
        public AzureAppResult RemoveAzureAdApplication(string appId, string appIdDelete, string tenantId, string clientSecret)
        {
            _logger.Debug("RemoveAzureAdApplication =>");

            PowerShellFunctionResult result;

            PowerShellFunctionExecutor powerShellFunctionExecutor = new PowerShellFunctionExecutor();

            // The parameter object only bundles the arguments; its fields are passed straight back
            // into the context below.
            var removeAzureAdAppScriptParams = new RemoveAzureAdApplicationScriptParams() { AppId = appId, TenantId = tenantId, ClientSecret = clientSecret, AppIdDelete = appIdDelete };

            // Create the context
            PowerShellFunctionContext powerShellFunctionContext = PowerShellFunctions.Contexts.RemoveAzureAdApplication(
                _domain,
                removeAzureAdAppScriptParams.AppId,
                removeAzureAdAppScriptParams.AppIdDelete,
                removeAzureAdAppScriptParams.TenantId,
                removeAzureAdAppScriptParams.ClientSecret);

            try
            {
                result = powerShellFunctionExecutor.Execute(powerShellFunctionContext);

                if (!result.Success || result.Errors.ContainsNonNullOrWhiteSpace())
                {
                    // if the execution throws errors, but no exceptions
                    string errors = string.Join(Environment.NewLine, result.Errors);
                    throw new ScriptExecutionException("ErrorsOnCreateAzureApplication" + Environment.NewLine + errors);
                }

                // The script's last output object is read as the id that was deleted; no output
                // leaves it null and the next guard throws.
                string appIdDeleted = result.Result?.LastOrDefault()?.ToString();

                ThrowIf.Argument.IsEmpty(appIdDeleted, nameof(appId));

                return new AzureAppResult()
                {
                    ClientId = appIdDeleted,
                    ScriptResult = result.Success,
                };
            }
            catch (Exception ex)
            {
                _logger.Warn("Error on RemoveAzureAdApplication", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// With no certificateFolder, the customer's files folder from the storage location manager
        /// is used. A new 30-character password is generated on each call, so the returned value is
        /// the only copy of it, and isExport picks both the certificate name suffix and the Azure
        /// environment.
        /// </summary>
        public CreateAzureApplicationScriptParams GenerateCreateAzureApplicationScriptParams(bool isExport, Configuration configuration, string certificateFolder = null, string appName = null)
        {
            return new CreateAzureApplicationScriptParams()
            {
                CertificateFolder = certificateFolder ?? _storageLocationManager.GetFilesFolder(configuration.CustomerId, configuration.ApplicationName),
                CertificateName = $"{configuration.ExchangeWsDomainName}_{(isExport ? "Export" : "Import")}_Certificate",
                CertificatePassword = new SecurePasswordGenerator().Generate(30),
                AppName = appName,
                AzureEnvironment = isExport ? configuration.AzureEnvironmentExport : configuration.AzureEnvironment,
            };
        }

        /// <summary>
        /// Throws on a null configuration or redirectUris and on a value that is not a valid HTTPS
        /// URL; a null appName becomes an empty string, and isExport picks the export or import
        /// admin credentials.
        /// </summary>
        public CreateAzureApplicationDelegatedScriptParams GenerateCreateAzureApplicationDelegatedScriptParams(bool isExport, Configuration configuration, string redirectUris, string appName)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(redirectUris, nameof(redirectUris));

            if (!redirectUris.IsValidHttpsUrl())
            {
                throw new ConfigurationException("RedirectUriisInvalid");
            }

            return new CreateAzureApplicationDelegatedScriptParams()
            {
                AdminEmail = isExport ? configuration.ExchangeWsAdminNameExport : configuration.ExchangeWsAdminName,
                AdminPassword = isExport ? configuration.ExchangeWsAdminPasswordExport : configuration.ExchangeWsAdminPassword,
                RedirectUris = redirectUris,
                AppName = appName ?? string.Empty,
            };
        }

        public void SetExecutionPolicy()
        {
            // Bypass with -Scope Process changes the policy for the current PowerShell process
            // only, not for the machine or user.
            _powerShellExecuter.PipelineInvoke("Set-ExecutionPolicy Bypass -Scope Process -Force");
        }

        public string PipelineInvokeLegacy(string script, List<NameValueStringPair> replacementVars)
        {
            return _powerShellExecuter.PipelineInvokeLegacy(script, replacementVars);
        }

        /// <summary>
        /// Only pipeline mode is supported; any other request throws. The script is a composite
        /// format string with {0} replaced by replacementVar, so literal braces in the script must
        /// be doubled.
        /// </summary>
        private ICollection<PSObject> PowerShellExecute(string script, string replacementVar, bool pipeline)
        {
            _logger.Debug("PowerShellExecute");

            if (!pipeline)
            {
                throw new ScriptExecutionException("FeatureNotSupported");
            }

            var ps = _powerShellExecuter.RunspaceInvoke(string.Format(script, replacementVar), out IList scriptErrors);

            // An empty output is treated as a failure just like reported errors, so callers never
            // receive an empty collection.
            if (scriptErrors.Count > 0 || ps.Count == 0)
            {
                throw new ScriptExecutionException(string.Format("ErrorPowerShellHelper", ListToString(scriptErrors)));
            }

            _logger.Debug("ps.Count={0}", ps.Count);

            return ps;
        }

        /// <summary>
        /// The objectType member decides the case: "shared" becomes a user entry, "resource" or
        /// "room" a resource entry only when the import platform allows resource migration, and
        /// anything else is skipped. Every failure, including a missing member value or a wrong
        /// cast, returns null rather than throwing.
        /// </summary>
        private UserConfiguration GeneratePersonalUserConfigurationByResult(Configuration configuration, PSObject configResult)
        {
            try
            {
                if (configResult == null || configResult.Members == null)
                {
                    return null;
                }

                string sourceClassification;
                bool isArchive = false;

                // A missing member gives null through ?.Value, which falls to the default case; a
                // non-string value throws InvalidCastException and ends in the catch.
                string psTypename = (string)configResult.Members["objectType"]?.Value;

                switch (psTypename)
                {
                    case "shared":

                        isArchive = true;

                        break;

                    case "resource":
                    case "room":

                        break;

                    default:
                        return null;
                }

                if (!isArchive && !PlatformHelper.IsResourceMigrationAllowed(configuration.MigrationPlatformImport))
                {
                    return null;
                }

                string displayName = (string)configResult.Members["displayName"]?.Value;
                sourceClassification = (string)configResult.Members["exportName"]?.Value;

                _logger.Trace("exportName: {0}", displayName);

                // Create a userconfiguration with an export and import name
                if (string.IsNullOrEmpty(sourceClassification))
                {
                    _logger.Warn("SourceEmail is empty for displayName={0}", displayName);
                    return null;
                }

                var importName = sourceClassification.Substring(0, sourceClassification.IndexOf("@", StringComparison.Ordinal));

                string psGivenName = (string)configResult.Members["givenName"]?.Value;

                string psSurname = (string)configResult.Members["surname"]?.Value;

                var userConfig = new UserConfiguration(configuration)
                {
                    ExportName = sourceClassification,
                    ImportName = importName,
                    GivenName = string.IsNullOrEmpty(psGivenName) ? importName : psGivenName,
                    FamilyName = string.IsNullOrEmpty(psSurname) ? importName : psSurname,
                    ObjectType = isArchive ? UserType.User : UserType.Resource,
                    ExportObjectType = isArchive ? UserType.User : UserType.Resource,
                    ProcessMail = true,
                    ProcessCalendar = true,
                    ProcessContacts = true,
                    ProcessDocuments = true,
                    ProcessUser = true,
                    Password = PasswordGenerator.Generate(10),
                    ObjectRef = sourceClassification,
                };

                return userConfig;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on Generate Flamingo User Config");
                return null;
            }
        }

        /// <summary>
        /// Dispatches on the first type name: UnifiedGroup goes through the objectType rules, while
        /// ModernGroup, live or deserialized from a remote session, becomes a group entry plus an
        /// optional SharePoint entry. Other types log a warning and give an empty list, never null.
        /// </summary>
        private IList<UserConfiguration> GeneratePersonalUserConfigurationByResult_O365Group_User_SharepointSite(Configuration configuration, PSObject configResult)
        {
            string psTypename = configResult.TypeNames.FirstOrDefault();

            switch (psTypename)
            {
                case "Microsoft.Exchange.Management.RecipientTasks.UnifiedGroup":
                    UserConfiguration groupConfig = GeneratePersonalUserConfigurationByResult(configuration, configResult);
                    if (groupConfig == null)
                    {
                        return new List<UserConfiguration>();
                    }

                    return new List<UserConfiguration>() { groupConfig };

                case "Microsoft.Exchange.Data.Directory.Management.ModernGroup":
                case "Deserialized.Microsoft.Exchange.Data.Directory.Management.ModernGroup":
                    return GeneratePersonalUserConfigurationByResult_User_SharepointSite(configuration, configResult);

                default:
                    _logger.Warn("Type not expected {0}", psTypename);
                    return new List<UserConfiguration>();
            }
        }

        /// <summary>
        /// Always yields the group mailbox entry first and adds a SharePoint entry only when the
        /// object has a site URL. Object types depend on the import flag: on import they are
        /// UnifiedGroup and SharePointOnline, otherwise both are User.
        /// </summary>
        private IList<UserConfiguration> GeneratePersonalUserConfigurationByResult_User_SharepointSite(Configuration configuration, PSObject configResult)
        {
            List<UserConfiguration> result = new List<UserConfiguration>();

            bool isImport = configuration.IsExchangeWsImport();

            // DisplayName serves as export name, import name and object reference, so both entries
            // depend on it.
            string exportEmailName = (string)configResult.Members["DisplayName"]?.Value;
            _logger.Trace("exportName: {0}", exportEmailName);

            var sharepointSiteName = (string)configResult.Members["SharePointSiteUrl"]?.Value;
            var sharepointGivenName = (string)configResult.Members["GivenName"]?.Value;

            // Create a userconfiguration with an export and import name
            UserConfiguration userConfig = new UserConfiguration(configuration)
            {
                ObjectType = isImport ? UserType.UnifiedGroup : UserType.User,
                ExportObjectType = UserType.UnifiedGroup,
                ExportName = exportEmailName,
                ImportName = exportEmailName,
                GivenName = sharepointGivenName,
                ProcessMail = true,
                ProcessCalendar = true,
                ProcessContacts = false,
                ProcessDocuments = false,
                ProcessNotes = false,
                ProcessSites = false,
                ProcessTasks = false,
                ProcessUser = true,
                Password = PasswordGenerator.Generate(10),
                ObjectRef = exportEmailName,
            };

            if (string.IsNullOrEmpty(userConfig.GivenName))
            {
                userConfig.GivenName = userConfig.ImportName;
            }

            // FamilyName is not set in the initializer above, so unless the constructor filled it,
            // it becomes the import name here.
            if (string.IsNullOrEmpty(userConfig.FamilyName))
            {
                userConfig.FamilyName = userConfig.ImportName;
            }

            result.Add(userConfig);

            // Example: DisplayName "Team A" with a site URL gives a second entry with ImportName
            // "Sharepoint_Team A" and ExportName and ObjectRef set to the URL, processing only
            // documents.
            if (!string.IsNullOrEmpty(sharepointSiteName))
            {
                UserConfiguration sharePointConfig = new UserConfiguration(configuration)
                {
                    ObjectType = isImport ? UserType.SharePointOnline : UserType.User,
                    ExportObjectType = UserType.SharePointOnline,
                    ExportName = sharepointSiteName,
                    ImportName = "Sharepoint_" + exportEmailName,
                    GivenName = "Sharepoint site",
                    FamilyName = sharepointGivenName,
                    ProcessMail = false,
                    ProcessCalendar = false,
                    ProcessContacts = false,
                    ProcessDocuments = true,
                    ProcessNotes = false,
                    ProcessSites = false,
                    ProcessTasks = false,
                    ProcessUser = true,
                    Password = PasswordGenerator.Generate(10),
                    ObjectRef = sharepointSiteName,
                };

                result.Add(sharePointConfig);
            }

            return result;
        }

        /// <summary>
        /// Joins entries with single spaces and no trailing separator; each entry is cast to
        /// PSObject by the foreach, so any other item type throws InvalidCastException.
        /// </summary>
        private static string ListToString(IList list)
        {
            StringBuilder sb = new StringBuilder();
            var separator = string.Empty;

            foreach (PSObject value in list)
            {
                sb.Append(separator);
                sb.Append(value.ToString());
                separator = " ";
            }

            return sb.ToString();
        }
    }
}
