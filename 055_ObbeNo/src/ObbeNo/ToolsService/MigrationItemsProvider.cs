/*
 * Builds the list of exportable items for the configured source platform: users, resources,
 * groups, shared drives, spaces, public folders, team sites or storage entries. GetUsers stores
 * the configuration it is given in a field, rejects some platforms, then looks up a per-platform
 * loader in a dictionary built by the constructor and calls it with the token. The loaders read
 * that stored configuration through the Configuration property, so GetUsers must run first.
 * Concurrent calls on one instance with different configurations would overwrite each other's
 * configuration. Cancellation is checked between remote calls, and optional extras are appended
 * after the main list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using mireza.Common;
using mireza.Migration.Box;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Groups;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.PowerShell;
using mireza.Migration.Core.SqlDatabase;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using mireza.Migration.Core.Storage;
using mireza.Migration.Dropbox;
using mireza.Migration.ExchangeWS;
using mireza.Migration.Google;
using mireza.Migration.Google.CloudStorage;
using mireza.Migration.Google.HangoutsApi;
using mireza.Migration.Imap;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.PowerShell;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.Zimbra;
using PoweredBy.Common.Utils;
using mireza.Migration.Amazon;
using mireza.Migration.Azure;

namespace PoweredBy.ToolsService
{
    /// <summary>
    /// Holds one configuration at a time; every loader below reads it, so this instance carries
    /// per-call state between GetUsers and the loader it picks.
    /// </summary>
    public class MigrationItemsProvider : IMigrationItemsProvider
    {
        /// <summary>
        /// Logs under the shared ObbeNo logger name, not under this class's name.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("ObbeNo.Common.Logging.ObbeNoLogger");

        /// <summary>
        /// Passed to the Dropbox init arguments and the Box admin service as the client name.
        /// </summary>
        private const string ClientName = "<client-name>";

        /// <summary>
        /// Not readonly because GetUsers replaces it on every call; the loaders in the dictionary
        /// capture this instance, not a configuration, so each call sees the latest value.
        /// </summary>
        private Configuration _configuration;
        private readonly IRepositoryFactory _repositoryFactory;
        private readonly IGroupExporterHelperFactory _groupExporterHelperFactory;
        private readonly IPowerShellExecuterFactory _powerShellExecuterFactory;
        /// <summary>
        /// Keyed by source platform; each loader takes a nullable token, and where a loader hands
        /// the token to a Google call, a null token is replaced with CancellationToken.None.
        /// </summary>
        private readonly Dictionary<MigrationPlatformExport, Func<CancellationToken?, List<UserConfiguration>>> _migrationPlatformGetUsersMapping;
        private Configuration Configuration => _configuration;
        private static readonly object ExchangeMutex = new object();

        public MigrationItemsProvider(
            IGroupExporterHelperFactory groupExporterHelperFactory,
            IPowerShellExecuterFactory powerShellExecuterFactory,
            IRepositoryFactory repositoryFactory)
        {
            // Null dependencies fail at construction rather than later, when a loader first uses
            // them.
            _groupExporterHelperFactory = groupExporterHelperFactory ?? throw new ArgumentNullException("groupExporterHelperFactory");
            _powerShellExecuterFactory = powerShellExecuterFactory ?? throw new ArgumentNullException("powerShellExecuterFactory");
            _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException("repositoryFactory");

            // Several platforms share one loader: all Exchange versions, Office365, HostedExchange
            // and O365OneDriveMulti map to GetAllUsersExchangeWS, and the three SharePoint values
            // map to GetAllMysiteUsers.
            _migrationPlatformGetUsersMapping = new Dictionary<MigrationPlatformExport, Func<CancellationToken?, List<UserConfiguration>>>
                {
                    { MigrationPlatformExport.GoogleAppsMigration, (cancellationToken) =>
                    {
                        var googleServices = GoogleAdminServiceFactory.GetAdminService(Configuration, Configuration.GoogleExportDomain, Configuration.GoogleExportAdminName, true);
                        // The positional arguments match the named call in GetAllUsersTeams: no
                        // usersObtainedHandler, no userId, no query, and allDomains set to true.
                        var allUsers = googleServices.GetUserList(
                            cancellationToken ?? CancellationToken.None,
                            null,
                            null,
                            null,
                            true);
                        // The check uses the import platform, not the export one, so calendar
                        // resources are listed only when the destination accepts resources.
                        if (PlatformHelper.IsResourceMigrationAllowed(Configuration.MigrationPlatformImport))
                        {
                            SafeActionUtil.Execute(() =>
                            {
                                var calendarResourceService = new GoogleCalendarResourceService(Configuration, Configuration.GoogleExportAdminName, true);
                                allUsers.AddRange(calendarResourceService.GetResourceList());
                            });
                        }
                        // Shared drives, groups and spaces are each appended in a separate
                        // SafeActionUtil.Execute call, so each extra is attempted on its own.
                        SafeActionUtil.Execute(() => allUsers.AddRange(googleServices.GetSharedDrives()));
                        SafeActionUtil.Execute(() => { allUsers.AddRange(GetAllGroups(cancellationToken)); });
                        SafeActionUtil.Execute(()=> allUsers.AddRange(GetAllSpaces()));
                        // Cancellation is checked once, after all the extras are gathered and
                        // before sorting.
                        cancellationToken?.ThrowIfCancellationRequested();
                        // Sorts in place with UserConfiguration's default comparison, so users,
                        // resources, drives, groups and spaces end up in one sequence.
                        allUsers.Sort();
                        return allUsers;
                    } },
                    {MigrationPlatformExport.O365OneDriveMulti, GetAllUsersExchangeWS},
                    {MigrationPlatformExport.Exchange2007, GetAllUsersExchangeWS},
                    {MigrationPlatformExport.Exchange2010, GetAllUsersExchangeWS},
                    {MigrationPlatformExport.Exchange2013, GetAllUsersExchangeWS},
                    {MigrationPlatformExport.Exchange2016, GetAllUsersExchangeWS},
                    {MigrationPlatformExport.Exchange2019, GetAllUsersExchangeWS},
                    {MigrationPlatformExport.Zimbra, (cancellationToken) =>
                    {
                        // The token is built from the configuration alone and shared by the
                        // service for both the user and the resource listings.
                        var zimbraToken = new ZimbraToken(Configuration, null);
                        var zimbraService = new ZimbraService(zimbraToken, Configuration);
                        cancellationToken?.ThrowIfCancellationRequested();
                        // The SOAP endpoint is derived from the configured server address, and the
                        // listing is limited to the configured Zimbra domain.
                        var zimbraUsers = zimbraService.GetAllZimbraUsers(ZimbraSoap.GetSoapUrl(Configuration, Configuration.ZimbraServerAddress), string.Empty,
                            Configuration.ZimbraDomain);
                        cancellationToken?.ThrowIfCancellationRequested();
                        //retrieve also resources
                        if (PlatformHelper.IsResourceMigrationAllowed(Configuration.MigrationPlatformImport))
                        {
                            SafeActionUtil.Execute(() =>
                            {
                                // Resources use the same endpoint and domain as users and are
                                // appended before ordering, so they are sorted together with
                                // users.
                                zimbraUsers.AddRange(zimbraService.GetAllZimbraResources(ZimbraSoap.GetSoapUrl(Configuration, Configuration.ZimbraServerAddress), string.Empty,
                    Configuration.ZimbraDomain));
                            });

                        }
                        cancellationToken?.ThrowIfCancellationRequested();
                        // Ordering happens on the raw Zimbra entries by export name, before
                        // mapping; each mapped entry is also added to
                        // Configuration.UserConfigurations, so every call appends there again.
                        return zimbraUsers
                            .OrderBy(x => x.ExportUserName)
                            .Select(CreateZimbraUserConfiguration)
                            .ToList();
                    }},
                    {MigrationPlatformExport.SharePoint2013, GetAllMysiteUsers},
                    {MigrationPlatformExport.SharePoint2016, GetAllMysiteUsers},
                    {MigrationPlatformExport.SharePoint, GetAllMysiteUsers},
                    {MigrationPlatformExport.GoogleDrive, GetAllUsersTeams},
                    {MigrationPlatformExport.Dropbox, GetAllUsersList},
                    {MigrationPlatformExport.Box, GetAllUsersBoxService},
                    {MigrationPlatformExport.Office365, GetAllUsersExchangeWS },
                    {MigrationPlatformExport.HostedExchange, GetAllUsersExchangeWS },
                    {MigrationPlatformExport.GoogleCloudStorage, GetAllUsersGoogleStorage },
                    { MigrationPlatformExport.AzureStorage, (cancellationToken) => {
                        // Init must be called before GetAllUsers; cancellation is checked between
                        // the two remote steps and again before returning.
                        var sourceBucketClient = new AzureCloudStorageService(Configuration, true, null, StorageObjectType.Users);
                        sourceBucketClient.Init();
                        cancellationToken?.ThrowIfCancellationRequested();

                        var resultTmp = sourceBucketClient.GetAllUsers();
                        cancellationToken?.ThrowIfCancellationRequested();
                        return resultTmp;
                    } },
                    { MigrationPlatformExport.AmazonStorage, (cancellationToken) =>
                    {
                        // Same sequence as the Azure loader: construct with the Users object type,
                        // Init, check the token, list, check the token again.
                        var sourceBucketClient = new AmazonCloudStorageService(Configuration, true, null, StorageObjectType.Users);
                        sourceBucketClient.Init();
                        cancellationToken?.ThrowIfCancellationRequested();

                        var resultTmp = sourceBucketClient.GetAllUsers();
                        cancellationToken?.ThrowIfCancellationRequested();
                        return resultTmp;
                    } },
                    {MigrationPlatformExport.GoogleTakeout, GetUsersFromGoogleTakeOut },
                };
        }

        /// <summary>
        /// Checks run in a fixed order: null argument, store the configuration, reject the listed
        /// platforms, then dispatch.
        /// </summary>
        public List<UserConfiguration> GetUsers(Configuration configuration, CancellationToken cancellationToken)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            // Stored before any check because the checks and the chosen loader both read the
            // Configuration property.
            _configuration = configuration;

            // Compares the enum value's name as text, so this matches only a member whose name is
            // exactly that string.
            if (Configuration.MigrationPlatform.ToString() == "PRICEWATERHOUSECOOPERS")
                throw new InvalidOperationException("This version doesn't support naming convention PWC");

            // Mixes text comparisons with one enum comparison; every one of these platforms ends
            // in the same "Not implemented yet" error.
            if (Configuration.MigrationPlatform.ToString() == "DROPBOX_ENTERPRISE" || Configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault ||
                Configuration.MigrationPlatform.ToString() == "EGNYTE")
            {
                throw new InvalidOperationException("Not implemented yet");
            }

            // Checked before the dictionary lookup, so the O365OneDriveMulti mapping is never
            // invoked through this method.
            if (Configuration.MigrationPlatform == MigrationPlatformExport.O365OneDriveMulti)
            {
                throw new InvalidOperationException("OneDrive use selection UI migration");
            }

            // Any platform without a dictionary entry ends here with an error naming the value.
            if (!_migrationPlatformGetUsersMapping.TryGetValue(Configuration.MigrationPlatform, out Func<CancellationToken?, List<UserConfiguration>> getUsersFunc))
            {
                throw new InvalidOperationException($"Unsupported value for MigrationPlatform {Configuration.MigrationPlatform}");
            }

            // The token arrives as a non-null value wrapped in CancellationToken?, so the ?.
            // checks inside the loaders actually run when called from here.
            return getUsersFunc(cancellationToken);
        }

        private List<UserConfiguration> GetAllUsersList(CancellationToken? cancellationToken)
        {
            // The token is checked after the service is built and before the remote user listing.
            var service = new DropboxAdminService(Configuration, new DropboxServiceInitArgs(Configuration, ClientName, null, null));
            cancellationToken?.ThrowIfCancellationRequested();
            return service.GetAllUsers();
        }

        private List<UserConfiguration> GetAllUsersBoxService(CancellationToken? cancellationToken)
        {
            // Uses the export-side client id, secret and admin email; this loader does not check
            // the token.
            var boxService = new BoxAdminService(Configuration, ClientName, string.Empty, Configuration.BoxClientIdExport, Configuration.BoxClientSecretExport, Configuration.BoxAdminEmailExport);
            return boxService.GetUserList();
        }

        /// <summary>
        /// Collects in up to four stages: users, groups, public folders if enabled, and team sites
        /// for Office365 only. Each stage has its own try, so a failure is logged as a warning and
        /// skipped, while cancellation is rethrown. The result can therefore be partial or empty.
        /// </summary>
        private List<UserConfiguration> GetAllUsersExchangeWS(CancellationToken? cancellationToken)
        {
            var userConfigurations = new List<UserConfiguration>();

            try
            {
                try
                {
                    cancellationToken?.ThrowIfCancellationRequested();

                    // If this fails, the list stays empty, but groups, public folders and team
                    // sites are still added to it.
                    userConfigurations = GetUsers(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Can't retrieve users");
                }

                try
                {
                    cancellationToken?.ThrowIfCancellationRequested();

                    // GetAllGroups logs and rethrows its own errors; here they are downgraded to a
                    // warning.
                    userConfigurations.AddRange(GetAllGroups(cancellationToken));
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Can't retrieve groups");
                }

                try
                {
                    cancellationToken?.ThrowIfCancellationRequested();

                    // Public folders are listed through a new exporter and only when the export
                    // configuration flag is set.
                    if (Configuration.ExchangeWsIncludePublicFoldersListExport)
                    {
                        var publicFoldersExporter = new ExchangeWsUserExporter(Configuration);
                        var publicFolders = publicFoldersExporter.ListPublicFolders();
                        userConfigurations.AddRange(publicFolders);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Can't retrieve public folders");
                }

                if (Configuration.MigrationPlatform == MigrationPlatformExport.Office365)
                {
                    try
                    {
                        //should be after users retrieve
                        cancellationToken?.ThrowIfCancellationRequested();

                        var sharePointSdkFactory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(Configuration, true));
                        ISharePointAdminService sharePointAdminService = sharePointSdkFactory.CreateOneDriveAdminService(true);

                        // GetTeamSites receives the list collected so far, which is why this stage
                        // runs after the users stage.
                        userConfigurations.AddRange(sharePointAdminService.GetTeamSites(userConfigurations));
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(e, "Can't retrieve teams");
                    }
                }
            }
            finally
            {
                // Runs on success, failure and cancellation alike, releasing the single PowerShell
                // executor kept for the import domain through the static factory, not the injected
                // one.
                PowerShellExecutorFactory.DisposeSingleExecutor(Configuration.ImportDomain);
            }

            return userConfigurations;
        }

        /// <summary>
        /// Lists only Google users across all domains; unlike the GoogleAppsMigration loader, it
        /// adds no resources, drives, groups or spaces.
        /// </summary>
        private List<UserConfiguration> GetAllUsersTeams(CancellationToken? cancellationToken)
        {
            var result = new List<UserConfiguration>();
            var googleServices = GoogleAdminServiceFactory.GetAdminService(Configuration, Configuration.GoogleExportDomain, Configuration.GoogleExportAdminName, true);
            var users = googleServices.GetUserList(
                cancellationToken ?? CancellationToken.None,
                usersObtainedHandler: null,
                userId: null,
                query: null,
                allDomains: true);
            cancellationToken?.ThrowIfCancellationRequested();

            // An empty listing returns the fresh empty list; otherwise the service's own list is
            // returned, after being sorted in place.
            if (users.Any())
            {
                result = users;
                result.Sort();
            }

            return result;
        }

        /// <summary>
        /// Maps a Zimbra entry with mail, calendar and contacts enabled, a generated 10-character
        /// password and the server as ObjectRef; it also registers the result in
        /// Configuration.UserConfigurations.
        /// </summary>
        private UserConfiguration CreateZimbraUserConfiguration(ZimbraUser user)
        {
            var userConfiguration = new UserConfiguration(Configuration);

            userConfiguration.ObjectType = userConfiguration.ExportObjectType = user.ObjectType;

            userConfiguration.ImportName = user.ImportUserName;
            userConfiguration.ExportName = user.ExportUserName;
            userConfiguration.FamilyName = user.Surname;
            userConfiguration.GivenName = user.Forename;
            userConfiguration.Password = PasswordGenerator.Generate(10);

            userConfiguration.ProcessCalendar = true;
            userConfiguration.ProcessContacts = true;
            userConfiguration.ProcessMail = true;

            userConfiguration.ObjectRef = user.Server;

            Configuration.UserConfigurations.Add(userConfiguration);
            return userConfiguration;
        }

        /// <summary>
        /// Same mapping as the Zimbra version, except the type is always User, ObjectRef is the
        /// mail address, and the result is not added to Configuration.UserConfigurations.
        /// </summary>
        private UserConfiguration CreateImapUserConfiguration(BasicUser user)
        {
            var userConfiguration = new UserConfiguration(Configuration);

            userConfiguration.ObjectType = userConfiguration.ExportObjectType = UserType.User;

            userConfiguration.ImportName = user.ImportUserName;
            userConfiguration.ExportName = user.ExportUserName;
            userConfiguration.FamilyName = user.Surname;
            userConfiguration.GivenName = user.Forename;
            userConfiguration.Password = PasswordGenerator.Generate(10);

            userConfiguration.ProcessCalendar = true;
            userConfiguration.ProcessContacts = true;
            userConfiguration.ProcessMail = true;

            userConfiguration.ObjectRef = user.MailAddress;
            return userConfiguration;
        }

        private List<UserConfiguration> GetAllMysiteUsers(CancellationToken? cancellationToken)
        {
            // Builds an on-premises admin service from the CSOM context created by the factory;
            // the token is not consulted.
            var sharePoinSdkFactory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, true));
            var sharePointAdminService = new SharePointOnPremiseAdminService(_configuration, sharePoinSdkFactory.CreateOneDriveCsom());
            // Users are read from the configured export MySite URL.
            return sharePointAdminService.GetUsersList(Configuration.SharePointOnPremiseMySiteUrlExport);
        }

        private List<UserConfiguration> GetUsers(CancellationToken? cancellationToken)
        {
            // On-premises Exchange 2007+ is read through EWS (ExchangeWsUserExporter.GetUserConfigurations,
            // one listing for every version); other platforms are read through the Graph service.
            var exchangeWsUserExporter = new ExchangeWsUserExporter(_configuration);

            if (PlatformVersionHelper.IsExportPlatformExchange2007Plus(_configuration.MigrationPlatform))
            {
                return exchangeWsUserExporter.GetUserConfigurations();
            }

            return exchangeWsUserExporter.GetUserConfigurationsGraphService();
        }

        /// <summary>
        /// Returns an empty list when the factory yields no helper; any failure while listing is
        /// logged as an error and rethrown to the caller.
        /// </summary>
        private List<UserConfiguration> GetAllGroups(CancellationToken? cancellationToken)
        {
            _logger.Debug("Start retrieving migrable groups");
            var userConfigurations = new List<UserConfiguration>();
            var groupsExporterHelper = _groupExporterHelperFactory.BuildGroupsExporterHelper(Configuration);

            try
            {
                if (groupsExporterHelper != null)
                {
                    // Each group is wrapped through the UserConfiguration constructor that takes
                    // the group object.
                    userConfigurations = groupsExporterHelper.GetGroups()
                .Select(x => new UserConfiguration(Configuration, x)).ToList();

                    _logger.Debug("{0} migrable groups found", userConfigurations.Count);
                }
                else
                {
                    _logger.Debug("The group configuration isn't set set. Skip retrieving migrable groups");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error - Retrieve groups");

                throw;
            }

            return userConfigurations;
        }

        private List<UserConfiguration> GetAllUsersGoogleStorage(CancellationToken? cancellationToken)
        {
            // Init must precede GetAllUsers, with the token checked after each remote step.
            var gcsService = new GoogleCloudStorageService(Configuration, true);
            gcsService.Init();
            cancellationToken?.ThrowIfCancellationRequested();

            var resultTmp = gcsService.GetAllUsers();
            cancellationToken?.ThrowIfCancellationRequested();
            return resultTmp;
        }

        /// <summary>
        /// The Chat spaces the export admin sees, each as an item of type GoogleSpace named by the
        /// space's resource name (spaces/...), imported under its display name.
        /// </summary>
        private List<UserConfiguration> GetAllSpaces()
        {
            // Spaces with no resource name are dropped; for example, a space named spaces/x with
            // an empty DisplayName gets spaces/x as both its export and its import name.
            var spacesService = new GoogleHangoutsServiceWrapper(Configuration, Configuration.GoogleExportAdminName, true);
            return spacesService.GetSpaces()
                .Where(space => space != null && !string.IsNullOrEmpty(space.Name))
                .Select(space =>
                {
                    var userConfiguration = new UserConfiguration(Configuration);
                    userConfiguration.ObjectType = userConfiguration.ExportObjectType = UserType.GoogleSpace;
                    userConfiguration.ExportName = space.Name;
                    userConfiguration.ImportName = string.IsNullOrEmpty(space.DisplayName) ? space.Name : space.DisplayName;
                    return userConfiguration;
                })
                .ToList();
        }

        /// <summary>
        /// Uses the same cloud storage service and Init sequence as GetAllUsersGoogleStorage, but
        /// lists Takeout users instead.
        /// </summary>
        private List<UserConfiguration> GetUsersFromGoogleTakeOut(CancellationToken? cancellationToken)
        {
            var gcsService = new GoogleCloudStorageService(Configuration, true);
            gcsService.Init();
            cancellationToken?.ThrowIfCancellationRequested();

            var resultTmp = gcsService.GetAllTakeoutUsers();
            cancellationToken?.ThrowIfCancellationRequested();
            return resultTmp;
        }
    }
}
