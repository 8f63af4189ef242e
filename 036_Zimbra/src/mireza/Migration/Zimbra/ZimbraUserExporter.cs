/*
 * Exports one Zimbra mailbox or resource and retries items that failed before.
 * CreateRestConnection builds a ZimbraService from a token for the export name and resolves
 * exactly one Zimbra account. It then loads the folder list from a SOAP response into a
 * ZimbraFolderParser. Along the way it sets _zimbraService and _zimbraUser, which the later steps
 * depend on, so it must run before them. The per-kind methods (mails, tasks, contacts, calendars)
 * walk a folder list and build a FolderItemExporter per folder. The exporters share one HybridSet
 * by ref, and the loop checks Controller.Stop before each folder. Failed-item retries re-export
 * whole failed folders first, then fetch and re-export single failed mails by path.
 */
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Zimbra
    {
    /// <summary>
    /// Implementation of <see cref="IUserExporter"/>
    /// </summary>
    /// <seealso cref="mireza.Migration.Core.IUserExporter" />
    public partial class ZimbraUserExporter : UserExporterBase
        {
        /// <summary>
        /// Assigned in CreateRestConnection and read by ProcessMailItemFailedItems, so that method
        /// works only after a connection was created.
        /// </summary>
        private ZimbraService _zimbraService;
        /// <summary>
        /// The single account resolved in CreateRestConnection. Every FolderItemExporter receives
        /// it, and its Server value can select the REST host.
        /// </summary>
        private ZimbraUser _zimbraUser;

        static ZimbraUserExporter()
            {
            // Set once for the type, before any instance runs, so all exporters write to the same
            // named logger.
            _logger = LogManager.GetLogger("ZimbraUserExporter");
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZimbraUserExporter" /> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public ZimbraUserExporter(Configuration configuration) : base(configuration)
            {
            }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <param name="user">The user.</param>
        public void TestConnection(UserConfiguration user)
            {
            // Only records the user for later calls; no request is sent here.
            _user = user;
            }

        /// <summary>
        /// Processes the account failed items.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        protected override void ProcessAccountFailedItems(UserStatistics statistics)
            {
            // Runs before the ProcessMail check, so a failed account lookup or folder load throws
            // even when mail retries are turned off. It also sets the service and account fields
            // that both retry methods use.
            var zimbraRestConnection = CreateRestConnection(statistics);
            if (_user.ProcessMail)
                {
                if (_user.ObjectType == UserType.User || _user.ObjectType == UserType.Resource)
                    {
                    // Whole failed folders are re-exported before single failed mails are fetched
                    // again.
                    ProcessMailAttachmentFailedItems(statistics, zimbraRestConnection);
                    ProcessMailItemFailedItems(statistics, zimbraRestConnection);
                    }
                }
            }

        /// <summary>
        /// Checks the proceed platform migration.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="statistics">The statistics.</param>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
            {
            }

        /// <summary>
        /// Processes the account.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        protected override void ProcessAccount(UserStatistics statistics)
            {
            FoldersToProcess(statistics);
            }

        /// <summary>
        /// Creates the rest connection.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        /// <returns></returns>
        /// <exception cref="ZimbraExporterException"></exception>
        private ZimbraFolderParser CreateRestConnection(IUserStatistics statistics)
            {
            // Stays null until the account is resolved; every failure path below throws, so null
            // is never returned.
            ZimbraFolderParser restConnection = default;

            var authenticationToken = new ZimbraToken(_configuration, _user.ExportName);

            // A new service and token are built on each call, replacing any service kept from an
            // earlier call.
            _zimbraService = new ZimbraService(authenticationToken, _configuration);

            _logger.Info("Migration type: {0}", _configuration.MigrationType);

            // The result of this first call is only logged and any exception is swallowed. Whether
            // the export can go on is decided by the later account and folder calls.
            try
                {
                var soapPreLoginResponse = _zimbraService.GetRootFolder(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress));
                _logger.Info(@"ZimbraUserExporter admin preLogin: ", soapPreLoginResponse);
                }
            catch (Exception ex)
                {
                _logger.Info(@"ZimbraUserExporter admin preLogin: ", ex.Message);
                }

            _logger.Info("Process Mail {0}, Calendars {1}, Contacts {2}, Tasks {3}", _user.ProcessMail.ToString(), _user.ProcessCalendar.ToString(), _user.ProcessContacts.ToString());

            List<ZimbraUser> zimbraUsers;

            // Export object types other than User and Resource are looked up with GetResource;
            // User and Resource go through GetAccount.
            if (!_user.ExportObjectType.Equals(UserType.User) && !_user.ExportObjectType.Equals(UserType.Resource))
                {
                zimbraUsers = _zimbraService.GetResource(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), _user.ExportName);
                }
            else
                {
                zimbraUsers = _zimbraService.GetAccount(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), _user.ExportName);
                }


            // Exactly one match is required. Zero matches also reach the throw and get the same
            // message.
            if (zimbraUsers.Count == 1)
                {
                _zimbraUser = zimbraUsers[0];
                }
            else
                {
                throw new ZimbraExporterException($"GetAccount multiple users result for Name: {_user.ExportName}");
                }

            // Example: with https configured and ZimbraDirectMailboxConnection set, the host is
            // the account's own Server; otherwise it is ZimbraServerAddress. In both cases the
            // port is ZimbraRESTPort.
            var uri = ZimbraRestClient.BuildRequestUrl(_configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.https), _configuration.ZimbraDirectMailboxConnection ? _zimbraUser.Server : _configuration.ZimbraServerAddress, _configuration.ZimbraRESTPort, _user.ExportName);

            restConnection = new ZimbraFolderParser(_configuration, uri);

            try
                {

                statistics.UpdateStatus(@"Getting Zimbra Folders", MigrationState.InProgress);

                // The SOAP response text is what LoadFromXml parses into folders. An empty or null
                // response is treated as a failed user login.
                var soapAccountLoginResponse = _zimbraService.GetDomainInfo(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress));

                if (string.IsNullOrEmpty(soapAccountLoginResponse))
                    {
                    throw new ZimbraExporterException("Could not login as user, use debug mode to see details");
                    }

                restConnection.LoadFromXml(soapAccountLoginResponse);

                _logger.Debug("Folders to process:");

                foreach (ZimbraFolder folder in restConnection.GetFolders())
                    {
                    _logger.Debug(folder);
                    }
                }
            catch (Exception ex)
                {
                // Every exception in this block is wrapped into one ZimbraExporterException,
                // including the empty-response one thrown above, and the original is kept as the
                // inner exception.
                throw new ZimbraExporterException(@"Exception when trying to get folders from zimbra" + ex.Message, ex);
                }

            return restConnection;
            }

        /// <summary>
        /// Processes the mails.
        /// </summary>
        /// <param name="folders">The folders.</param>
        /// <param name="statistics">The statistics.</param>
        /// <exception cref="System.Exception">Controller.Stop</exception>
        private void ProcessMails(List<ZimbraFolder> folders, UserStatistics statistics)
            {
            // One set is passed by ref to every FolderItemExporter built in this call. The finally
            // block clears it whether the loop ends normally or throws.
            HybridSet<string> folderIds = new HybridSet<string>(true);

            statistics.UpdateStatus(@"Exporting Mails", MigrationState.InProgress);
            try
                {
                foreach (ZimbraFolder folder in folders)
                    {
                    // Checked before each folder. The plain exception goes to the outer catch,
                    // which skips the error log because Stop is set and then rethrows.
                    if (Controller.Stop)
                        {
                        throw new Exception("Controller.Stop");
                        }

                    // Example: a folder UuId of "abc" and an ImportName of "u1" give the source id
                    // "abc|u1".
                    string sourceId = folder.UuId + "|" + _user.ImportName;

                    // The retry record for the folder is obtained before the export, so the catch
                    // below can hand it to SaveFolderError.
                    var failedItem = GetFailedItemManager()
                        .CreateFailedItemRetry(_configuration, _user.ImportName, sourceId, MessageType.Folder, ZimbraFailedItemHelper.CreateMailId(folder.FolderId), _user.ExportName);


                    try
                        {
                        _logger.Info("Load item : {0} for {1}.", (string.IsNullOrEmpty(folder.Name) ? folder.FolderType.ToString() : folder.Name), _configuration.MigrationType);

                        var zimbraMailBoxProcessor = new FolderItemExporter(_configuration, folder, _zimbraUser, _user, ref folderIds, _monitor, GetFailedItemManager());

                        zimbraMailBoxProcessor.ExportMail(statistics);
                        }
                    catch (ImportThreadException)
                        {
                        throw;
                        }
                    catch (Exception ex)
                        {
                        ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, folder.Name, ex, failedItem, sourceId);
                        }

                    // Runs after every folder, whether its export succeeded or was recorded as an
                    // error.
                    MemoryUtils.FlushMemory(true);
                    }

                // Runs once, after all folders. It is skipped when no monitor is set, and it is
                // not reached if the loop throws.
                _monitor?.ProcessStoredIds(statistics, MessageType.Mail, null);
                }
            catch (Exception ex)
                {
                // Every exception is rethrown; only the logging is suppressed for a requested
                // stop.
                if (Controller.Stop != true)
                    {
                    _logger.Error(ex, @"LoadItems");
                    }
                throw;
                }
            finally
                {
                folderIds.Clear();
                }

            }

        /// <summary>
        /// Processes the tasks.
        /// </summary>
        /// <param name="folders">The folders.</param>
        /// <param name="statistics">The statistics.</param>
        /// <exception cref="System.Exception">Controller.Stop</exception>
        private void ProcessTasks(List<ZimbraFolder> folders, UserStatistics statistics)
            {
            HybridSet<string> folderIds = new HybridSet<string>(true);

            statistics.UpdateStatus(@"Exporting Tasks", MigrationState.InProgress);

            try
                {
                foreach (ZimbraFolder folder in folders)
                    {
                    if (Controller.Stop)
                        {
                        throw new Exception("Controller.Stop");
                        }

                    _logger.Info(@"Process tasks : {0}", string.IsNullOrEmpty(folder.Name) ? @"Empty" : folder.Name);

                    // Tasks get no monitor. Unlike mails, errors are not caught per folder, so a
                    // failure in one folder ends the task export for the folders after it.
                    var zimbraMailBoxProcessor = new FolderItemExporter(_configuration, folder, _zimbraUser, _user, ref folderIds, null, GetFailedItemManager());

                    zimbraMailBoxProcessor.ExportTasks(statistics);

                    MemoryUtils.FlushMemory(true);
                    }
                }
            catch (Exception ex)
                {
                if (Controller.Stop != true)
                    {
                    _logger.Error(ex, @"LoadTasks");
                    }
                throw;
                }
            finally
                {
                folderIds.Clear();
                }

            }

        /// <summary>
        /// Processes the contacts.
        /// </summary>
        /// <param name="folders">The folders.</param>
        /// <param name="statistics">The statistics.</param>
        /// <exception cref="System.Exception">Controller.Stop</exception>
        private void ProcessContacts(List<ZimbraFolder> folders, UserStatistics statistics)
            {
            HybridSet<string> folderIds = new HybridSet<string>(true);

            statistics.UpdateStatus(@"Exporting Contacts", MigrationState.InProgress);

            try
                {
                foreach (ZimbraFolder folder in folders)
                    {
                    if (Controller.Stop)
                        {
                        throw new Exception("Controller.Stop");
                        }

                    _logger.Info(@"Process contacts : {0}", string.IsNullOrEmpty(folder.Name) ? @"Empty" : folder.Name);

                    // First pass: ExportContacts with true runs over every folder.
                    var zimbraMailBoxProcessor = new FolderItemExporter(_configuration, folder, _zimbraUser, _user, ref folderIds, null, GetFailedItemManager());

                    zimbraMailBoxProcessor.ExportContacts(statistics, true);

                    MemoryUtils.FlushMemory(true);
                    }

                // Second pass, with false and logged as contact groups. It starts only after the
                // first pass has covered every folder. Example: folders A and B run as A(true),
                // B(true), A(false), B(false).
                foreach (ZimbraFolder folder in folders)
                    {
                    if (Controller.Stop)
                        {
                        throw new Exception("Controller.Stop");
                        }

                    _logger.Info(@"Process contact groups : {0}", string.IsNullOrEmpty(folder.Name) ? @"Empty" : folder.Name);

                    var zimbraMailBoxProcessor = new FolderItemExporter(_configuration, folder, _zimbraUser, _user, ref folderIds, null, GetFailedItemManager());

                    zimbraMailBoxProcessor.ExportContacts(statistics, false);

                    MemoryUtils.FlushMemory(true);
                    }
                }
            catch (Exception ex)
                {
                if (Controller.Stop != true)
                    {
                    _logger.Error(ex, @"LoadContacts");
                    }
                throw;
                }
            finally
                {
                folderIds.Clear();
                }

            }

        /// <summary>
        /// Processes the calendars.
        /// </summary>
        /// <param name="folders">The folders.</param>
        /// <param name="statistics">The statistics.</param>
        /// <exception cref="System.Exception">Controller.Stop</exception>
        private void ProcessCalendars(List<ZimbraFolder> folders, UserStatistics statistics)
            {
            HybridSet<string> folderIds = new HybridSet<string>(true);

            statistics.UpdateStatus(@"Exporting Calendars", MigrationState.InProgress);

            try
                {
                foreach (ZimbraFolder folder in folders)
                    {
                    if (Controller.Stop)
                        {
                        throw new Exception("Controller.Stop");
                        }

                    // Only the first folder of type Calendar is exported; the break leaves the
                    // loop right after it.
                    if (folder.FolderType == BasicFolderType.Calendar)
                        {
                        _logger.Info(@"Process calendar : {0}", string.IsNullOrEmpty(folder.Name) ? @"Empty" : folder.Name);

                        var zimbraMailBoxProcessor = new FolderItemExporter(_configuration, folder, _zimbraUser, _user, ref folderIds, null, GetFailedItemManager());

                        zimbraMailBoxProcessor.ExportAppointments(statistics);

                        MemoryUtils.FlushMemory(true);
                        break;
                        }
                    }

                // When MigrateAllCalendars is set, every SubCalendar folder is exported as well.
                // Here the memory flush runs for each folder, including the ones that are skipped.
                if (_configuration.MigrateAllCalendars)
                    {
                    foreach (ZimbraFolder folder in folders)
                        {
                        if (Controller.Stop)
                            {
                            throw new Exception("Controller.Stop");
                            }

                        if (folder.FolderType == BasicFolderType.SubCalendar)
                            {
                            _logger.Info(@"Process calendar : {0}", folder.Name);

                            var zimbraMailBoxProcessor = new FolderItemExporter(_configuration, folder, _zimbraUser, _user, ref folderIds, null, GetFailedItemManager());

                            zimbraMailBoxProcessor.ExportAppointments(statistics);
                            }

                        MemoryUtils.FlushMemory(true);
                        }
                    }

                }
            catch (Exception ex)
                {
                if (Controller.Stop != true)
                    {
                    _logger.Error(ex, @"load calendars");
                    }
                throw;
                }
            finally
                {
                folderIds.Clear();
                }

            }

        /// <summary>
        /// Tests the admin connection.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public static void TestAdminConnection(Configuration configuration)
            {
            // Success means only that no exception was thrown; the returned accounts are
            // discarded.
            ZimbraService zimbra = new ZimbraService(new ZimbraToken(configuration, configuration.ZimbraTestUserName), configuration);

            var zimbraUsers = zimbra.GetAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), configuration.ZimbraAdminName);
            }

        /// <summary>
        /// Tests the delegated SOAP connection.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public static void TestDelegatedSOAPConnection(Configuration configuration)
            {
            ZimbraService zimbra = new ZimbraService(new ZimbraToken(configuration, configuration.ZimbraTestUserName), configuration);

            // The response is discarded; the test passes if the call returns.
            zimbra.GetDomainInfo(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress));
            }

        /// <summary>
        /// Tests the delegated rest connection.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <exception cref="System.Exception">No account was returned for the admin name.</exception>
        public static void TestDelegatedRESTConnection(Configuration configuration)
            {
            // create GetPreAuth token
            var token = new ZimbraToken(configuration, configuration.ZimbraTestUserName);

            ZimbraService zimbra = new ZimbraService(token, configuration);

            var zimbraUsers = zimbra.GetAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), configuration.ZimbraAdminName);

            // A null or empty result throws. With several results, the first one is used.
            if (zimbraUsers == null || zimbraUsers.Count == 0)
                {
                throw new Exception("GetAccount multiple users result for Name");
                }
            var mailStoreRESTZimbraUser = zimbraUsers[0];

            var restClient = new ZimbraRestClient(token, configuration);

            var url = string.Format(@"{0}{1}:{2}/service/home/{3}/{3}/_export",
                configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.https) ? @"https://" : @"http://",
                configuration.ZimbraDirectMailboxConnection ? mailStoreRESTZimbraUser.Server : configuration.ZimbraServerAddress,
                configuration.ZimbraRESTPort,
                configuration.ZimbraTestUserName) + @"?fmt=zip&query=in:inbox";

            // The downloaded text is ignored; only whether the call returns or throws matters.
            restClient.GetText(url);
            }

        /// <summary>
        /// Processes the mail item failed items.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        /// <param name="client">The client.</param>
        private void ProcessMailItemFailedItems(UserStatistics statistics, ZimbraFolderParser client)
            {
            // Only failed items of type Mail for this import user and export name are retried
            // here.
            var failedItems = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName, MessageType.Mail, statistics.UserExportName);

            if (failedItems.IsNullOrEmpty())
                {
                _logger.Debug("No failed mails to retry for user {0}", _user.ImportName);
                return;
                }

            ZimbraFolder exportFolder;
            ItemResultExport itemResult;
            string path = default;

            foreach (var failedItem in failedItems)
                {
                // GetMail turns the stored source ids into the path sent to GetMailboxInfo.
                // Records it cannot read are skipped with a warning instead of failing the retry
                // run.
                if (!ZimbraFailedItemHelper.GetMail(failedItem.SourceIds, out path))
                    {
                    _logger.Warn("Failed item of unknown type in {0}: {1}", "GetMailItemFailedItems", failedItem.Id);

                    continue;
                    }

                var sourceId = failedItem.Id;
                // Built before the try so that the catch can record a failure against this item.
                itemResult = ItemExporterBase.GetItemResultExport(_configuration, sourceId, failedItem.UserId, failedItem.MigrationItemType);
                // This fresh folder is used only to parse the response and as the folder of the
                // exporter below; the item's real parent folder is looked up separately.
                exportFolder = new ZimbraFolder(_configuration);

                try
                    {
                    var zimbraMailResponse = _zimbraService.GetMailboxInfo(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), path);

                    if (string.IsNullOrEmpty(zimbraMailResponse))
                        {
                        throw new ZimbraExporterException(@"Zimbra returned empty failed item! ");
                        }

                    var zimbraItem = exportFolder.ParseItem(_zimbraService, zimbraMailResponse);

                    if (zimbraItem == null)
                        {
                        throw new ZimbraExporterException($"Zimbra item not found in export :{sourceId}");
                        }

                    // The parent folder is found by matching FolderId against the item's ParentId
                    // among the loaded folders. A null id on either side never matches.
                    var zimbraFolder = client.GetFolders().FirstOrDefault(o => o.FolderId != null && zimbraItem.ParentId != null && o.FolderId.Equals(zimbraItem.ParentId));
                    if (zimbraFolder == null)
                        {
                        throw new ZimbraExporterException($"Zimbra folder not found: {sourceId}");
                        }

                    // Each retried item gets its own new set; nothing is shared between retries.
                    HybridSet<string> folderIds = new HybridSet<string>(true);

                    var zimbraMailBoxProcessor = new FolderItemExporter(_configuration, exportFolder, _zimbraUser, _user, ref folderIds, _monitor, GetFailedItemManager());

                    var itemProcessor = new MailMessageItem(_configuration, zimbraItem, _user, zimbraFolder, zimbraMailBoxProcessor.GetRestClient(), GetFailedItemManager());

                    zimbraMailBoxProcessor.ExportItem(statistics, itemProcessor, zimbraItem);
                    }
                catch (Exception ex)
                    {
                    // Any failure for one item is recorded with its source id and type, and the
                    // loop goes on with the next failed item.
                    ItemExporterBase.SaveItemError(itemResult, sourceId, failedItem.MigrationItemType, ex, null);
                    }
                }

            // Runs after all failed mails, with the same Mail type that ProcessMails uses.
            _monitor?.ProcessStoredIds(statistics, MessageType.Mail, null);
            }

        /// <summary>
        /// Processes the failed folders by exporting them again.
        /// </summary>
        /// <param name="statistics">The statistics.</param>
        /// <param name="client">The client.</param>
        private void ProcessMailAttachmentFailedItems(UserStatistics statistics, ZimbraFolderParser client)
            {
            // These are the Folder records that ProcessMails creates with
            // ZimbraFailedItemHelper.CreateMailId(folder.FolderId). Here GetMail yields a path
            // that is compared with FolderId.
            var failedItems = GetFailedItemManager().GetFailedItems(_configuration, _user.ImportName, MessageType.Folder, statistics.UserExportName);

            if (failedItems.IsNullOrEmpty())
                {
                _logger.Debug("No failed mails to retry for user {0}", _user.ImportName);
                return;
                }

            foreach (var failedItem in failedItems)
                {
                string path = null;
                if (!ZimbraFailedItemHelper.GetMail(failedItem.SourceIds, out path))
                    {
                    _logger.Warn("Failed item of unknown type in {0}: {1}", "GetMailItemFailedItems", failedItem.Id);

                    continue;
                    }

                // Exact string equality with the folder id. A record with no matching loaded
                // folder is skipped without a log entry.
                ZimbraFolder zimbraFolder = client.GetFolders().FirstOrDefault(o => o.FolderId == path);

                if (zimbraFolder != null)
                    {
                    // Each folder is re-exported through ProcessMails, so it gets its own status
                    // update, id set and stored-id processing. A failure again creates a folder
                    // error record through that method's catch.
                    ProcessMails(new List<ZimbraFolder> { zimbraFolder }, statistics);
                    }
                }

            // Runs once after all folder retries, in addition to the Mail-type processing done
            // inside each ProcessMails call.
            _monitor?.ProcessStoredIds(statistics, MessageType.Folder, null);
            }
        }
    }
