/*
 * Builds an authenticated Exchange Web Services connection for one target mailbox, then runs
 * per-category import steps and connection tests against it. The constructor chooses the service
 * URL: a configured direct URL, or else endpoint resolution, or else a placeholder. It then
 * attaches credentials picked by the configured credential method, may apply impersonation, and
 * wraps everything in one ExchangeService kept in a field. Each Import method checks its
 * user-configuration flag, marks the step in progress in the statistics and hands that shared
 * service to a category-specific importer; the calendar step then deletes stored entries flagged
 * latest for the import name. The SharePoint and O365 group tests share one lazily created object
 * factory.
 */
using mireza.Common;
using static mireza.Common.ThrowIf;
using mireza.Migration.Core;
using mireza.Migration.Core.Helpers;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.ExchangeWS.ServiceResolver;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    ///   Class that handles the import of user data into an Exchange server.
    /// </summary>
    public class ExchangeWsUserImporter
    {
        private static readonly ILogger logger = LogManager.GetLogger(nameof(ExchangeWsUserImporter));
        /// <summary>
        /// Offline address book values written by reference during endpoint resolution and passed
        /// on to the calendar importer. They stay null when a direct URL is configured, because
        /// resolution is then skipped.
        /// </summary>
        private readonly string activeOfflineAddressBookName;
        private readonly Configuration configuration;
        private readonly string offlineAddressBookServer;
        private readonly string offlineAddressBookUrl;
        private readonly string userEmail;

        /// <summary>
        /// Created on first use by TestConnectionsSharePoint or TestO365Group and reused by both
        /// after that. The ConfigurationResolver arguments of whichever method runs first therefore
        /// stay in effect for later calls to the other.
        /// </summary>
        private IOneDriveSharePointObjectFactory migrationSupportFactory = null;
        /// <summary>
        /// The one connection wrapper built in the constructor; GetExchangeService returns it to
        /// every importer and to TestConnection.
        /// </summary>
        private readonly ExchangeService service;

        /// <summary>
        /// A failed endpoint lookup does not stop construction, because any exception there falls
        /// back to the placeholder URL. The admin email and password are always handed to the
        /// resolver, whatever credential method is set, while ExchangeWsCredentialMethod decides
        /// which account signs the requests.
        /// </summary>
        public ExchangeWsUserImporter(Configuration configuration,
                                      string userId,
                                      string adminEmail, string adminPassword,
                                      string userEmail, string userPassword,
                                      Nullable<UserType> userType = null,
                                      IFailedItemManager failedItemManager = null)
        {
            string url;
            IEndpointResolver endpointResolver = new ConfigurationCredentials(configuration);
            this.configuration = configuration;
            this.userEmail = userEmail;

            logger.Debug("ExchangeWsUserImporter(nameof:userId={0},nameof:adminEmail={1},userEmail={2},userType={3})");
            logger.Debug("PreparedBy dev.contact@vendor.example");
            try
            {
                // A configured direct URL bypasses endpoint resolution entirely, so the offline
                // address book fields are never filled on this path.
                if (!string.IsNullOrEmpty(this.configuration.ExchangeWsDirectEWSUrl))
                {
                    url = this.configuration.ExchangeWsDirectEWSUrl;
                }
                else
                {
                    // Google Apps imports resolve in placeholder mode, and every other source
                    // platform uses SOAP discovery.
                    var currentMode = configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps ?
                                             ExchangeServiceResolverMode.Placeholders :
                                             ExchangeServiceResolverMode.DiscoverySoap;

                    // The user email is passed as both UserEmail and UserId, and delegation is
                    // turned off for the import side.
                    var args = new ExchangeServiceResolverArgs()
                    {
                        AdminEmail = adminEmail,
                        AdminPassword = adminPassword,
                        UseDelegation = false,
                        UserEmail = userEmail,
                        UserId = userEmail,
                        AuthenticationConfiguration = new Core.OAuth.Microsoft.AuthenticatedServiceConfiguration(configuration, isExport: false)
                    };
                    string pnote_original = null;
                    // Besides returning the URL, the resolver fills the three offline address book
                    // fields through ref parameters. The value written to the first ref argument
                    // is not used afterwards.
                    url = endpointResolver.ResolveEndpoint(this.configuration.ExchangeWsAutoDiscoveryUrl, currentMode, args,
                                                           ref pnote_original, ref this.offlineAddressBookServer, ref this.offlineAddressBookUrl, ref this.activeOfflineAddressBookName);

                    // An empty result is handled like a failure and replaced with the placeholder,
                    // so the credential registration below always gets a URL string.
                    if (string.IsNullOrEmpty(url))
                    {
                        url = ConstantStrings.EWsPlaceholder;
                    }
                }
            }
            catch (Exception ex)
            {
                // Resolution failures are only logged as warnings, and construction continues
                // against the placeholder endpoint.
                logger.Warn(ex,
                                  "Could not get the url for user {0} - using a default one url({1}).",
                                  userEmail,
                                  ConstantStrings.EWsPlaceholder);
                url = ConstantStrings.EWsPlaceholder;
            }
            logger.Debug("(url={0})", url);
            logger.Debug("(ExchangeWsCredentialMethod={0})",
                               this.configuration.ExchangeWsCredentialMethod);

            // The credential is registered for the resolved URL under the configured
            // authentication method's name. If the credential method matches none of the three
            // branches below, the cache stays empty.
            System.Net.CredentialCache credentials = new System.Net.CredentialCache();
            if (this.configuration.ExchangeWsCredentialMethod ==
                          ExchangeCredentialMethod.UserImport)
            {
                logger.Debug("Using user {0} in configuration", userEmail);
                // UserImport signs requests as the target user, with that user's own password.
                credentials.Add(new Uri(url),
                                      this.configuration.ExchangeWsAuthenticationMethod.ToString(),
                                      AutodiscoverHelper.BuildCredential(userEmail, userPassword));
            }
            else if (this.configuration.ExchangeWsCredentialMethod ==
                          ExchangeCredentialMethod.AdminImport)
            {
                logger.Debug("Using admin {0} in configuration", adminEmail);
                // AdminImport signs as the admin account. When ExchangeWsUseLoggedInCredentials is
                // set, it uses the current process's default network credentials instead.
                credentials.Add(new Uri(url),
                                      this.configuration.ExchangeWsAuthenticationMethod.ToString(),
                                      this.configuration.ExchangeWsUseLoggedInCredentials ?
                                      System.Net.CredentialCache.DefaultNetworkCredentials :
                                      AutodiscoverHelper.BuildCredential(adminEmail, adminPassword));
            }
            else if (this.configuration.ExchangeWsCredentialMethod ==
                          ExchangeCredentialMethod.AdminProvision)
            {
                logger.Debug("Using admin {0} in configuration to provision new impersonated user", adminEmail);
                // AdminProvision builds the same admin credential as AdminImport. Unlike
                // AdminImport, it does not by itself trigger impersonation below.
                credentials.Add(new Uri(url),
                                                   this.configuration.ExchangeWsAuthenticationMethod.ToString(),
                                                   this.configuration.ExchangeWsUseLoggedInCredentials ?
                                                   System.Net.CredentialCache.DefaultNetworkCredentials :
                                                   AutodiscoverHelper.BuildCredential(adminEmail, adminPassword));
            }

            var exchangeService = new ServiceResolver.AuthenticatedService(url, credentials, configuration, false);

            // Impersonation of the target user is applied for AdminImport, and also for the two
            // second-stage impersonate user types whatever the credential method is. In every
            // other case requests run as the signed-in account.
            if (this.configuration.ExchangeWsCredentialMethod == ExchangeCredentialMethod.AdminImport
                || (userType == UserType.m365secondStageImpersonate || userType == UserType.google2secondStageImpersonate))
            {
                exchangeService.ApplyImpersonation(userId, userEmail, userType);
            }
            // The requested server version comes from the configuration's version mapping for the
            // import direction.
            exchangeService.RequestServerVersion = ExchangeVersionMapper.Map(configuration, mireza.Migration.Core.Enums.Direction.Import);
            logger.Debug("(RequestServerVersion={0})", exchangeService.RequestServerVersion);
            exchangeService.PreAuthenticate = true;

            // Retry count, timeout and maximum wait all come from configuration, and Export =
            // false marks this wrapper as import-side.
            this.service = new ExchangeService(new ExchangeServiceConfiguration()
            {
                Service = exchangeService,
                UserEmail = this.userEmail,
                UserId = userId,
                RetryCount = this.configuration.ExchangeWsRetryCount,
                Timeout = this.configuration.ExchangeWsTimeout,
                MaxWait = this.configuration.ExchangeWsMaxWaitTime,
                Export = false
            });
        }

        internal ExchangeService GetExchangeService()
        {
            return service;
        }

        /// <summary>
        ///   Tests if the connection to the Exchange can be made. It tests if the arguments
        ///   given in the constructor are correct. As a big part of this method consits in
        ///   connecting and executing commands in Exchange, it may take a long time to
        ///   finish.
        /// </summary>
        public void TestConnection()
        {
            try
            {
                // Reading the Inbox serves as the probe: success means the URL, the credentials
                // and any impersonation all work together.
                GetExchangeService().GetFolder(StandardFolder.Inbox);
            }
            catch (System.Net.WebException e)
            {
                // Only WebException is translated here, and every other exception propagates
                // unchanged. A WebException without a response keeps just its own message.
                if (e.Response != null)
                {
                    var headers = e.Response.Headers.GetValues("X-DiagInfo");
                    var headerValues = new StringBuilder();
                    // The separator starts empty and becomes ", " after the first value. Two
                    // X-DiagInfo values a and b are therefore joined as "a, b", with no leading
                    // comma.
                    var separator = string.Empty;

                    if (headers != null)
                    {
                        foreach (var headerValue in headers)
                        {
                            headerValues.Append(separator);
                            headerValues.Append(headerValue);

                            separator = ", ";
                        }
                    }

                    // When the response has no X-DiagInfo header, the header part of the message
                    // is simply empty.
                    throw new ExchangeWSExporterException(
                        string.Format("Error from request: {0} - (header/log info returned by the remote server: {1})", e.Message, headerValues));
                }
                else
                {
                    throw new ExchangeWSExporterException(e.Message);
                }
            }
        }

        internal void ImportCalendars(UserConfiguration userConfiguration,
                                        IUserStatistics statistics,
                                        ExchangeFolderScanner folderScanner,
                                        CategoryManager categoryManager)
        {
            // When the calendar flag is off, nothing happens at all, not even a status update.
            if (userConfiguration.ProcessCalendar)
            {
                statistics.UpdateStatus(ProcedureInfo.GetCurrentName(), MigrationState.InProgress);
                logger.Info("Processing calendar");
                // The offline address book values found while the constructor resolved the
                // endpoint are handed on to the calendar importer here.
                var calendarImporter = new CalendarExchangeImporter(configuration, GetExchangeService(), userConfiguration,
                                                                                folderScanner, categoryManager,
                                                                                offlineAddressBookServer, offlineAddressBookUrl, activeOfflineAddressBookName);
                calendarImporter.ImportCalendars(statistics);

                // Cleanup runs only after ImportCalendars returns normally. If the import throws,
                // the stored entries are left in place.
                CleanOldCalendarMigrationData(userConfiguration);
            }
        }

        /// <summary>
        /// Deletes the entries flagged latest under the user's import name, for the mail message,
        /// appointment, task, contact and note item types in turn.
        /// </summary>
        private void CleanOldCalendarMigrationData(UserConfiguration userConfiguration)
        {
            try
            {
                List<Type> typeList = new List<Type>();
                typeList.Add(MailMessageFactory.GetConcreteType());
                typeList.Add(typeof(InternalAppointment));
                typeList.Add(typeof(InternalTask));
                typeList.Add(typeof(InternalContact));
                typeList.Add(typeof(InternalNote));

                foreach (var type in typeList)
                {
                    // The fourth argument is true for every type except the concrete mail message
                    // type.
                    var dbAccess = DbAccessFactory.Create(configuration,
                                                          type,
                                                          userConfiguration.ImportName,
                                                          type != MailMessageFactory.GetConcreteType(),
                                                          false, false);

                    IDbAccess db = dbAccess;
                    
                    // Only entries whose path equals the import name and whose latest flag is true
                    // are selected for deletion.
                    var entriesFilter = new Dictionary<String, Object>();
                    entriesFilter.Add(ConstantStrings.PathField, userConfiguration.ImportName);
                    entriesFilter.Add(ConstantStrings.LatestField, true);

                    foreach (var entry in db.GetEntries(entriesFilter))
                    {
                        dbAccess.Delete(entry.Id);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged as a warning and swallowed. Because the try wraps the
                // whole loop, the types after the failing one are not cleaned.
                logger.Warn(ConstantStrings.ERROR_RECORDED_CALENDAR_MIGRATION_CLEANUP, ex.Message);
            }
        }


        internal void ImportContacts(UserConfiguration userConfiguration, IUserStatistics statistics, ExchangeFolderScanner folderScanner)
        {
            if (userConfiguration.ProcessContacts)
            {
                statistics.UpdateStatus(ProcedureInfo.GetCurrentName(), MigrationState.InProgress);
                logger.Info("Processing contacts");
                // Contacts are imported using only the import name and the folder scanner; no
                // category manager is passed.
                var contactImporter = new AddressBookImporter(configuration, GetExchangeService(),
                                                                      userConfiguration.ImportName, folderScanner);
                contactImporter.ImportAddressBooks(statistics);
            }
        }

        internal void ImportTasks(UserConfiguration userConfiguration, IUserStatistics statistics, ExchangeFolderScanner folderScanner,
                                                                                                             CategoryManager categoryManager)
        {
            if (userConfiguration.ProcessTasks)
            {
                statistics.UpdateStatus(ProcedureInfo.GetCurrentName(), MigrationState.InProgress);
                logger.Info("Processing tasks");
                // Tasks go through CalendarItemImporter, which receives the category manager.
                var taskImporter = new CalendarItemImporter(configuration, GetExchangeService(),
                                                                        userConfiguration.ImportName, folderScanner, categoryManager);
                taskImporter.ImportCalendarItems(statistics);
            }
        }

        internal void ImportNotes(UserConfiguration userConfiguration, IUserStatistics statistics, ExchangeFolderScanner folderScanner,
                                                                                                            CategoryManager categoryManager)
        {
            if (userConfiguration.ProcessNotes)
            {
                statistics.UpdateStatus(ProcedureInfo.GetCurrentName(), MigrationState.InProgress);
                logger.Info("Processing notes");
                // Notes use NoteMigrator with the shared service and the same folder scanner and
                // category manager as tasks.
                var noteImporter = new NoteMigrator(configuration, GetExchangeService(),
                                                                      userConfiguration.ImportName, folderScanner, categoryManager);
                noteImporter.ImportNotes(statistics);
            }
        }

        public void TestConnectionsSharePoint(string userEmail)
        {
            // An empty email is rejected before any factory is created.
            Argument.IsEmpty(userEmail, nameof(userEmail));

            if (this.migrationSupportFactory == null)
            {
                this.migrationSupportFactory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(configuration, false, true));
            }

            // The target user configuration is built from the shared configuration, with only
            // ImportName set to the given email.
            ISharePointOnlineService spoService = this.migrationSupportFactory?.CreateSharePointOnlineService(new UserConfiguration(this.configuration)
            {
                ImportName = userEmail
            }, null, true, false);

            // A null service is turned into an exporter exception, so callers get a clear message
            // instead of a null reference.
            if (spoService == null)
            {
                throw new ExchangeWSExporterException("A SharePoint service could not be created!");
            }

            spoService.TestConnections();
        }

        public void TestO365Group(string o365GroupEmail, bool checkIsSharePointTestShouldRun)
        {
            // O365 tests must be executed through delegation mode!

            var migrationToUse = this.configuration.ExchangeWsAuthenticationMethod;

            // Any authentication method other than OAuthDelegated is rejected before a factory or
            // a group service is created.
            if (migrationToUse != ExchangeWSAuthenticationMethod.OAuthDelegated)
            {
                throw new ExchangeWSExporterException($"O365 tests must be executed through delegation mode. Is configured method {migrationToUse}");
            }

            if (this.migrationSupportFactory == null)
            {
                this.migrationSupportFactory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(configuration, false, checkIsSharePointTestShouldRun));
            }

            // The group service comes from the shared factory, which may already have been built
            // by TestConnectionsSharePoint with its own resolver arguments.
            IGraphGroupService o365GroupService = this.migrationSupportFactory.CreateGraphGroupService();

            if (o365GroupService == null)
            {
                throw new ExchangeWSExporterException("An O365 group service could not be created!");
            }

            o365GroupService?.TestO365Group(o365GroupEmail, checkIsSharePointTestShouldRun);
        }

        public void TestGetUserDelegated(bool checkIsSharePointTestShouldRun)
        {
            // A fresh reader and configuration resolver are built on every call; the cached
            // factory is not used here.
            mireza.Migration.SharePoint.Common.Interfaces.IGraphServiceReader graphService = 
                new mireza.Migration.SharePoint.O365Group.Service.GraphServiceFactory().CreateServiceReader(new ConfigurationResolver(configuration, false, checkIsSharePointTestShouldRun));

            graphService.GetUserDelegated();
        }
    }
}
