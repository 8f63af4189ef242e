/*
 * Exports one Zimbra user's mailbox folder by folder and also holds static checks that connect to
 * the Zimbra server. Each Migrate method follows the same pattern. It creates a fresh HybridSet of
 * item ids and passes it by ref to a new ZimbraFolderExporter for every folder, so all folders in
 * one call share that set. Before each folder it checks Controller.Stop, after each folder it
 * flushes memory, and it clears the set in a finally block. ProcessAccount hands the whole account
 * to Impersonation, and TestConnection only records the user.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Zimbra
{
    public class ZimbraUserExporter : UserExporterBase
    {
        private ZimbraService _service;
        /// <summary>
        /// Account handed to every folder exporter; the Migrate methods read it but never assign
        /// it.
        /// </summary>
        private ZimbraUser _account;
        /// <summary>
        /// Static, so the most recent TestConnection call on any instance sets this value for all
        /// instances.
        /// </summary>
        private static string _hostName;

        /// <summary>
        /// Runs once, before the type is first used, and gives the inherited _logger a logger named
        /// by ItemInfo.GetMethodName().
        /// </summary>
        static ZimbraUserExporter()
        {
            _logger = LogManager.GetLogger(ItemInfo.GetMethodName());
        }

        public ZimbraUserExporter(Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Makes no network call; it only stores the user and copies its export name into the
        /// static host name.
        /// </summary>
        public void TestConnection(UserConfiguration user)
        {
            _user = user;
            _hostName = _user.ExportName;
        }

        /// <summary>
        /// Left empty, so this exporter adds no platform-specific check before migrating a user.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics) { }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            Impersonation(statistics);
        }

        /// <summary>
        /// Exports mail folder by folder. A failure in one folder is saved against that folder and
        /// the loop goes on, except ImportThreadException, which ends the run. Only this method
        /// passes _monitor to the folder exporters.
        /// </summary>
        private void MigrateItems(List<ZimbraFolder> folders, UserStatistics statistics)
        {
            // One set for the whole call, passed by ref so every folder exporter in the loop works
            // on the same instance.
            HybridSet<string> itemIdsSet = new HybridSet<string>(true);

            statistics.UpdateStatus(Constants.STATUS_GETTING_ITEMS_TO_IMPORT, MigrationState.Running);

            try
            {
                foreach (ZimbraFolder folder in folders)
                {
                    // The stop exception is caught by the outer catch, which skips the error log
                    // because Stop is set, and is then rethrown.
                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.ERROR_STOP_REQUESTED);
                    }

                    try
                    {
                        // Mail folders without a name are logged by their folder type instead.
                        _logger.Info(Constants.LOG_EXPORT_ITEMS_FROM_FOLDER, String.IsNullOrEmpty(folder.Name) ? folder.FolderType.ToString() : folder.Name);

                        ZimbraFolderExporter folderExporter = new ZimbraFolderExporter(_configuration, folder, _account, _user, ref itemIdsSet, _monitor);
                        folderExporter.ExportEmails(statistics);
                    }
                    catch (ImportThreadException)
                    {
                        // Rethrown so it skips the per-folder handler below and reaches the outer
                        // catch, ending the run instead of being saved as one folder's error.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The folder's error is recorded under the import name and the loop
                        // continues with the next folder.
                        ItemResult.SaveFolderError(_configuration, statistics, _user.ImportName, folder.Name, ex);
                    }

                    MemoryUtils.FlushMemory(true);
                }

                // Stored ids are processed once, after every folder has been exported, and only
                // when a monitor exists.
                if (_monitor != null)
                {
                    _monitor.ProcessStoredIds(statistics, MessageType.NOT_SET, null);
                }
            }
            catch (Exception ex)
            {
                // A requested stop is expected, so only other failures are logged; the exception
                // is rethrown in both cases.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, Constants.ERROR_GETTING_ITEMS_TO_IMPORT);
                }
                throw;
            }
            finally
            {
                // Runs on success, stop or failure, so the shared set never outlives this call.
                itemIdsSet.Clear();
            }
        }

        /// <summary>
        /// Has no per-folder catch, so the first folder that throws aborts the remaining folders.
        /// The folder exporters get no monitor.
        /// </summary>
        private void MigrateTasks(List<ZimbraFolder> folders, UserStatistics statistics)
        {
            HybridSet<string> itemIdsSet = new HybridSet<string>(true);

            statistics.UpdateStatus(Constants.STATUS_GETTING_ITEMS_TO_IMPORT, MigrationState.Running);

            try
            {
                foreach (ZimbraFolder folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.ERROR_STOP_REQUESTED);
                    }

                    _logger.Info(Constants.LOG_EXPORT_ITEMS_FROM_FOLDER, String.IsNullOrEmpty(folder.Name) ? Constants.LOG_INBOX : folder.Name);

                    ZimbraFolderExporter folderExporter = new ZimbraFolderExporter(_configuration, folder, _account, _user, ref itemIdsSet, null);
                    folderExporter.ExportTasks(statistics);

                    MemoryUtils.FlushMemory(true);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, Constants.ERROR_EXPORTING_ITEMS_FROM_FOLDER);
                }
                throw;
            }
            finally
            {
                itemIdsSet.Clear();
            }
        }

        /// <summary>
        /// Makes two full passes over the folders with the same id set. Every folder is exported
        /// with the flag set to true before any folder is exported with false.
        /// </summary>
        private void MigrateContacts(List<ZimbraFolder> folders, UserStatistics statistics)
        {
            HybridSet<string> itemIdsSet = new HybridSet<string>(true);

            statistics.UpdateStatus(Constants.STATUS_GETTING_ITEMS_TO_IMPORT, MigrationState.Running);

            try
            {
                foreach (ZimbraFolder folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.ERROR_STOP_REQUESTED);
                    }

                    _logger.Info(Constants.LOG_SETTING_ITEMS_READ_STATUS, String.IsNullOrEmpty(folder.Name) ? Constants.LOG_INBOX : folder.Name);

                    ZimbraFolderExporter folderExporter = new ZimbraFolderExporter(_configuration, folder, _account, _user, ref itemIdsSet, null);
                    folderExporter.ExportContacts(statistics, true);

                    MemoryUtils.FlushMemory(true);
                }

                // Second pass. It starts only after the first pass has covered every folder and
                // reuses the set the first pass filled.
                foreach (ZimbraFolder folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.ERROR_STOP_REQUESTED);
                    }

                    _logger.Info(Constants.LOG_SETTING_ITEMS_MARK_STATUS, String.IsNullOrEmpty(folder.Name) ? Constants.LOG_INBOX : folder.Name);

                    ZimbraFolderExporter folderExporter = new ZimbraFolderExporter(_configuration, folder, _account, _user, ref itemIdsSet, null);
                    folderExporter.ExportContacts(statistics, false);

                    MemoryUtils.FlushMemory(true);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, Constants.ERROR_EXPORTED_ITEMS_FROM_FOLDER);
                }
                throw;
            }
            finally
            {
                itemIdsSet.Clear();
            }
        }

        /// <summary>
        /// The first loop exports only the first folder of type CALENDAR and then stops. When
        /// MigrateAllCalendars is set, a second loop exports every OTHER_CALENDAR folder.
        /// </summary>
        private void MigrateCalendarItems(List<ZimbraFolder> folders, UserStatistics statistics)
        {
            HybridSet<string> itemIdsSet = new HybridSet<string>(true);

            statistics.UpdateStatus(Constants.STATUS_GETTING_ITEMS_TO_IMPORT, MigrationState.Running);

            try
            {
                foreach (ZimbraFolder folder in folders)
                {

                    if (Controller.Stop)
                    {
                        throw new Exception(Constants.ERROR_STOP_REQUESTED);
                    }

                    if (folder.FolderType == BasicFolderType.CALENDAR)
                    {
                        _logger.Info(Constants.LOG_EXPORT_CALENDAR_ITEMS_FROM_FOLDER, String.IsNullOrEmpty(folder.Name) ? Constants.LOG_INBOX : folder.Name);

                        ZimbraFolderExporter folderExporter = new ZimbraFolderExporter(_configuration, folder, _account, _user, ref itemIdsSet, null);
                        folderExporter.ExportAppointments(statistics);

                        MemoryUtils.FlushMemory(true);

                        // For folders [CALENDAR A, CALENDAR B], only A is exported; B is not
                        // OTHER_CALENDAR, so the second loop skips it as well.
                        break;
                    }
                }

                if (_configuration.MigrateAllCalendars)
                {
                    foreach (ZimbraFolder folder in folders)
                    {

                        if (Controller.Stop)
                        {
                            throw new Exception(Constants.ERROR_STOP_REQUESTED);
                        }

                        if (folder.FolderType == BasicFolderType.OTHER_CALENDAR)
                        {
                            _logger.Info(Constants.LOG_EXPORT_CALENDAR_ITEMS_FROM_FOLDER + folder.Name);

                            ZimbraFolderExporter folderExporter = new ZimbraFolderExporter(_configuration, folder, _account, _user, ref itemIdsSet, null);
                            folderExporter.ExportAppointments(statistics);
                        }

                        // Memory is flushed for every folder in this loop, including folders that
                        // were not exported.
                        MemoryUtils.FlushMemory(true);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, Constants.ERROR_EXPORTING_CALENDAR_ITEMS_FROM_FOLDER);
                }
                throw;
            }
            finally
            {
                itemIdsSet.Clear();
            }

        }

        /// <summary>
        /// Authenticates as the configured test user and asks the SOAP endpoint for the admin
        /// account; the returned list is discarded.
        /// </summary>
        public static void TestAdminConnection(Configuration configuration)
        {
            ZimbraToken token = new ZimbraToken(configuration, configuration.ZimbraTestUserName);
            ZimbraService service = new ZimbraService(token, configuration);
            service.GetAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), configuration.ZimbraAdminName);
        }

        /// <summary>
        /// Uses the same token setup, but only requests server info over SOAP.
        /// </summary>
        public static void TestDelegatedSOAPConnection(Configuration configuration)
        {
            ZimbraToken token = new ZimbraToken(configuration, configuration.ZimbraTestUserName);
            ZimbraService service = new ZimbraService(token, configuration);
            service.GetServerInfo(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress));
        }

        /// <summary>
        /// Looks up the admin account over SOAP, takes the first result and then requests the test
        /// user's inbox content over REST.
        /// </summary>
        public static void TestDelegatedRESTConnection(Configuration configuration)
        {
            ZimbraToken token = new ZimbraToken(configuration, configuration.ZimbraTestUserName);
            ZimbraService service = new ZimbraService(token, configuration);
            System.Collections.Generic.List<ZimbraUser> accounts = service.GetAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), configuration.ZimbraAdminName);

            if (accounts == null || accounts.Count == 0)
            {
                throw new System.Exception(Constants.ERROR_USER_MUST_BE_SELECTED);
            }

            // When more than one account is returned, only the first one decides the REST host.
            ZimbraUser account = accounts[0];
            ZimbraRestClient restHelper = new ZimbraRestClient(token, configuration);

            // Any protocol other than HTTP selects the HTTPS prefix. With
            // ZimbraDirectMailboxConnection true and account.Server "mbx1", the host is "mbx1"
            // whatever ZimbraServerAddress holds. The port and the test user name follow, then the
            // inbox content suffix is appended.
            string restUrl = String.Format(Constants.ZIMBRA_REST_URL_FORMAT, configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.HTTP) ? Constants.ZIMBRA_REST_URL_HTTP : Constants.ZIMBRA_REST_URL_HTTPS, configuration.ZimbraDirectMailboxConnection ? account.Server : configuration.ZimbraServerAddress, configuration.ZimbraRESTPort, configuration.ZimbraTestUserName) + Constants.ZIMBRA_REST_URI_INBOX_CONTENT_FORMAT;
            // Only the request matters here; the returned string is not used.
            restHelper.GetString(restUrl);
        }
    }
}
