/*
 * Collects the mailbox, group and optional public folder and team site names of one side of a
 * migration for a readiness check. The constructor uses the platform type to choose between the
 * import and the export domain, and builds a PowerShell executer for that domain.
 * ObtainDomainItems runs the whole collection through MutexLocker. It first loads users through
 * Graph, then adds group names, public folders and team sites. It fires a progress event after
 * each stage and checks for cancellation between stages. Failures in the optional stages are
 * logged as warnings and skipped. The base class receives the result and uses FormatResultMessage
 * and LogError to report it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Common;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using mireza.Migration.Core.DomainItems;
using mireza.Migration.Core.Groups;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.Core.PowerShell;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using NLog;
using PoweredBy.Localization;

namespace mireza.Migration.ExchangeWS.DomainItems
{
    public class ExchangeDomainItemsCollector : BaseDomainItemsCollector
    {
        /// <summary>
        /// Selects the domain, the success message and the SharePoint resolver flags.
        /// </summary>
        private readonly PlatformType platformType;
        private readonly IGroupExporterHelperFactory groupExporterHelperFactory;
        private readonly IPowerShellExecuter powerShellExecuter;
        /// <summary>
        /// Set once in the constructor: ImportDomain for Destination, ExportDomain for any other
        /// platform type.
        /// </summary>
        private string GoogleAdminEmail { get; set; }

        public ExchangeDomainItemsCollector(Configuration configuration, PlatformType platformType, CancellationToken token, IGroupExporterHelperFactory groupExporterHelperFactory, IPowerShellExecuterFactory powerShellExecuterFactory)
            : base(configuration, token)
        {
            this.platformType = platformType;

            this.groupExporterHelperFactory = groupExporterHelperFactory ?? throw new ArgumentNullException(nameof(groupExporterHelperFactory));

            SetGoogleAdminEmail(platformType == PlatformType.Destination ? _configuration.ImportDomain : _configuration.ExportDomain);

            if (powerShellExecuterFactory == null)
            {
                throw new ArgumentNullException(nameof(powerShellExecuterFactory));
            }

            // Built once for each collector and disposed in the finally block of
            // ObtainDomainItems.
            powerShellExecuter = powerShellExecuterFactory.BuildPowerShellExecuter(GetGoogleAdminEmail());
        }

        private static readonly NLog.Logger logger = LogManager.GetLogger("ExchangeDomainItemsCollector");

        /// <summary>
        /// Static, so one lock object is shared by every instance in the process.
        /// </summary>
        private static readonly object LockExecuteCmdlet = new object();

        private string GetGoogleAdminEmail()
        {
            return GoogleAdminEmail;
        }

        private void SetGoogleAdminEmail(string googleAdminEmail)
        {
            GoogleAdminEmail = googleAdminEmail;
        }

        protected override DomainItemsResult ObtainDomainItems()
        {
            // The collection runs as a delegate passed to MutexLocker.LockAndExecute, together
            // with the localized label for retrieving users.
            return MutexLocker.LockAndExecute(() =>
            {
                var result = new DomainItemsResult
                {
                    Domain = GetGoogleAdminEmail(),
                    Groups = new Dictionary<string, HashSet<string>>(),
                };

                try
                {
                    List<UserConfiguration> usersConfig;

                    var exchangeWsExporter = new ExchangeWsUserExporter(_configuration);
                    // This call has no inner catch, so its failure ends the whole collection; the
                    // finally block still disposes the executer.
                    usersConfig = exchangeWsExporter.GetUserConfigurationsGraphService();

                    // The first progress event reports only the user count.
                    FireItemsObtainedEvent(usersConfig.Count);

                    _token.ThrowIfCancellationRequested();

                    try
                    {
                        // A case-insensitive key comparer means group names such as "Sales" and
                        // "sales" collide and ToDictionary throws. The catch below then logs a
                        // warning, and Groups stays the empty dictionary.
                        result.Groups = GetUserConfigurations()
                            .ToDictionary(v => v.ExportName,
                                v => new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, "ExchangeWS:DomainItemsCollector: Failed to obtain the local group information. It will be skipped.");
                    }

                    FireItemsObtainedEvent(usersConfig.Count, result.Groups.Count);

                    _token.ThrowIfCancellationRequested();

                    try
                    {
                        // Public folders are appended to the user list, so their ExportName values
                        // end up in Users.
                        if (_configuration.ExchangeWsIncludePublicFoldersListExport)
                        {
                            List<UserConfiguration> publicFolders = exchangeWsExporter.ListPublicFolders();

                            usersConfig.AddRange(publicFolders);

                            FireItemsObtainedEvent(usersConfig.Count, result.Groups.Count);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(ex, "ExchangeWS:DomainItemsCollector: Failed to obtain public folders from Exchange. This will be skipped.");
                    }

                    _token.ThrowIfCancellationRequested();

                    // Team sites are added only when exporting from Office 365 to Google Drive
                    // with the team site list option set.
                    if (_configuration.MigrationPlatform == MigrationPlatformExport.Office365 &&
                            _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive && _configuration.SharePointIncludeTeamSitesUserListExport)
                    {
                        try
                        {
                            var adminService = ObtainSharePointAdminService();

                            // GetTeamSites receives the list gathered so far, which includes any
                            // public folders.
                            usersConfig.AddRange(adminService.GetTeamSites(usersConfig));

                            FireItemsObtainedEvent(usersConfig.Count, result.Groups.Count);
                        }
                        catch (Exception ex)
                        {
                            logger.Warn(ex, "ExchangeWS:DomainItemsCollector: Failed to obtain sites for Team Sites and Google Shared Drive matching. This will be skipped.");
                        }
                    }

                    _token.ThrowIfCancellationRequested();

                    // Null entries are dropped, and the case-insensitive set merges "Alice" and
                    // "ALICE" into one entry. As a result, Users.Count can be smaller than
                    // usersConfig.Count.
                    result.Users = new HashSet<string>(
                        usersConfig.Where(v => v != null)
                            .Select(v => v.ExportName), StringComparer.OrdinalIgnoreCase);
                }
                finally
                {
                    powerShellExecuter.Dispose();
                }

                return result;
            }, Core.Resources.ServiceExchangeActionRetrieveUsers);
        }

        private ISharePointAdminService ObtainSharePointAdminService()
        {
            // Source and destination differ only in the first ConfigurationResolver argument.
            if (platformType == PlatformType.Source)
            {
                var factory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, true, true));

                return factory.CreateOneDriveAdminService(false);
            }

            var factoryImport = new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, false, true));

            return factoryImport.CreateOneDriveAdminService(false);
        }

        private void PipelineInvokeConfn(string script, List<NameValueStringPair> properties, string message)
        {
            if (string.IsNullOrEmpty(script))
            {
                logger.Info("ExchangeWS: Skipping PowerShellInvoke as no correct script is provided.");

                return;
            }

            if (!properties.Any(v => v.Name == "TrustAllCerts"))
            {
                properties.Add(new NameValueStringPair
                {
                    Name = "TrustAllCerts",
                    Value = (!_configuration.ValidateSSLCertificates).ToString()
                });
            }

            lock (LockExecuteCmdlet)
            {
                try
                {
                    if (!AssemblyLoader.LoadAssembly("PowerShellHelper.dll"))
                    {
                        throw new Exception("Exchange.ps1 couldn't be loaded.");
                    }

                    powerShellExecuter.SetExecutionPolicy();

                    var resut = powerShellExecuter.PipelineInvokeLegacy(script, properties);

                    logger.Info("ExchangeWS: {0}: {1}", message, resut);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "ExchangeWS: Failed to execute {0}: {1}", message, ex.Message);

                    throw;
                }
            }
        }

        protected override string FormatResultMessage(DomainItemsResult domainItems)
        {
            // The message is formatted with the chosen domain and the final user count.
            return string.Format(
                platformType == PlatformType.Source
                    ? MigrationReadinessTests.SourceData_Success
                    : MigrationReadinessTests.DestinationData_Success, domainItems.Domain, domainItems.Users.Count);
        }

        protected override void LogError(Exception ex, string message)
        {
            logger.Error(ex, message);
        }

#pragma warning disable S3776 // Cognitive Complexity of methods should not be too high

        /// <summary>
        /// Maps each group returned by the helper to a UserConfiguration. A null helper yields an
        /// empty list. Errors are logged here and rethrown, and the caller in ObtainDomainItems
        /// turns them into a warning.
        /// </summary>
        private List<UserConfiguration> GetUserConfigurations()
        {
            logger.Debug("ExchangeWS:DomainItemsCollector: Starting to collect group members from /groups directory.");

            var users = new List<UserConfiguration>();

            var groupsExporterHelper = groupExporterHelperFactory.BuildGroupsExporterHelper(_configuration);

            try
            {
                if (groupsExporterHelper != null)
                {
                    users = groupsExporterHelper.GetGroups()
                        .Select(v => new UserConfiguration(_configuration, v))
                        .ToList();

                    logger.Debug("ExchangeWS:DomainItemsCollector: Found {0} member(s) from /groups directory.", users.Count);
                }
                else
                {
                    logger.Debug("ExchangeWS:DomainItemsCollector: Not collecting groups members from /groups directory due no friendly name or primary key is provided.");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "ExchangeWS:DomainItemsCollector: There was a problem fetching groups from /groups directory.");

                throw;
            }

            return users;
        }
    }
}
