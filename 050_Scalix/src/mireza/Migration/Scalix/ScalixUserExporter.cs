/*
 * Exports one Scalix mailbox by building a per-user service URL and handing each folder category
 * to FolderItemExporter. Process records the user's export name in a static field and then runs
 * the base workflow. ProcessAccount lists the mailbox through ScalixItemCollector and routes mail,
 * contact, calendar and task folders to their own loops. Each loop shares one HybridSet across its
 * exporters, checks Controller.Stop before every folder, flushes memory per folder and clears the
 * set when it ends. Only mail folders are filtered through ValidFolder, and TestConnection reuses
 * the same URL and credential helpers for a single GET.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PoweredBy.Localization;
using mireza.Common;
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;

namespace mireza.Migration.Scalix
{
    public class ScalixUserExporter : UserExporterBase
    {
        #region Constructor

        public ScalixUserExporter(Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Runs once for the type, before its first use, to set the logger under a fixed name.
        /// </summary>
        static ScalixUserExporter()
        {
            _logger = LogManager.GetLogger("ScalixUserExporter");
        }

        #endregion

        #region CreateExportCredentials

        /// <summary>
        /// Export name of the user being processed. It is static, so it holds whichever value
        /// Process or TestConnection set last, and BuildUserPath reads it instead of taking a
        /// parameter.
        /// </summary>
        private static string _username;


        /// <summary>
        /// Joins the configured Scalix login and the current export name after a "Basic " prefix,
        /// with nothing encoded: login "admin" and export name "user1" give "Basic admin:user1".
        /// The parameter supplies only the login, so _username must already be set.
        /// </summary>
        internal static string BuildUserPath(Configuration _conf)
        {
            return "Basic " + _conf.ScalixUsername + ":" + _username;
        }

        #endregion

        #region ProcessAccountFailedItems

        /// <summary>
        /// Failed-item handling is passed to ProcessFailedItemsNotSupported instead of being done
        /// by this exporter.
        /// </summary>
        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            ProcessFailedItemsNotSupported();
        }

        #endregion ProcessAccountFailedItems

        #region CheckProceedPlatformMigration

        /// <summary>
        /// Left empty, so no platform check runs for this source before migration.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }

        #endregion

        #region Process

        public override ResultStatus Process(UserConfiguration user)
        {
            // Set before the base run so that any credentials built during it carry this user's
            // export name.
            _username = user.ExportName;
            return base.Process(user);
        }

        #endregion

        public void TestConnection(UserConfiguration user)
        {
            // Both fields are set first because BuildBaseURL reads _user and BuildUserPath reads
            // _username.
            _user = user;
            _username = _user.ExportName;
            WebRequestHelper _wr = new WebRequestHelper(_configuration);
            // Requests the mailbox's Account resource as a connection probe; nothing here catches
            // a failure, so any exception from MakeGetRequest reaches the caller.
            _wr.MakeGetRequest(BuildBaseURL() + "Account", "/Account('')", BuildUserPath(_configuration), _configuration.ScalixPassword, true, 3, null);
        }

        private string BuildBaseURL()
        {
            var url = new StringBuilder();

            // Add Protocol
            url.Append(_configuration.ScalixConnectionProtocol == ConnectionProtocol.HTTP ? "http" : "https");

            // complete protocol
            url.Append("://");

            // Add server
            url.Append(_configuration.ScalixServerAddress);

            url.Append(':');

            // Add port number
            url.Append(_configuration.ScalixServerPort.ToString());

            // Add main Scalix url
            url.Append("/lservice/Mailbox('");

            // Reads _user, so _user must be set before this method is called.
            url.Append(_user.ExportName);

            url.Append("')/");

            return url.ToString();
        }

        protected override void ProcessAccount(UserStatistics statistics)
        {
            // Lists the mailbox once, then exports each kind of folder the user is set up for.
            var collector = new ScalixItemCollector(_configuration, BuildBaseURL(), _user);
            collector.RequestItemList();
            // The four categories run in this fixed order, and each depends only on its own flag.
            // An exception from one loop is rethrown, so later categories are not reached.
            if (_user.ProcessMail) ProcessFolders(collector.GetMailItems(), statistics);
            if (_user.ProcessContacts) ProcessContacts(collector.GetContactItems(), statistics);
            if (_user.ProcessCalendar) ProcessCalendar(collector.GetCalendarItems(), statistics);
            if (_user.ProcessTasks) ProcessTasks(collector.GetTaskItems(), statistics);
        }

        /// <summary>
        /// Process the mail folders that pass the folder selection
        /// </summary>
        /// <param name="folders">The folders</param>
        /// <param name="statistics">To update the folders statuses</param>
        private void ProcessFolders(IEnumerable<ExportFolder> folders, UserStatistics statistics)
        {
            // One set is shared by every exporter in this call, passed by ref, and emptied in the
            // finally block whatever the outcome.
            HybridSet<string> threadSet = new HybridSet<string>(true);
            statistics.UpdateStatus(MigrationLogStatus.Running.ToString(), MigrationState.InProgress);
            try
            {
                foreach (var folder in folders)
                {
                    // A stop request is turned into an exception carrying ConversionStopped, which
                    // the catch below rethrows without logging it as an error.
                    if (Controller.Stop)
                    {
                        throw new Exception(MigrationLogStatus.ConversionStopped.ToString());
                    }

                    // Only mail folders go through the exclusion, inclusion and mode filter;
                    // contacts, calendars and tasks skip it.
                    if (ValidFolder(folder))
                    {
                        _logger.Info("Migrating mails('{0}')", string.IsNullOrEmpty(folder.GetVisibleURL()) ? "/" : folder.GetVisibleURL());
                        // Only the mail exporter receives the monitor.
                        FolderItemExporter exporter = new FolderItemExporter(_configuration, folder, _user, ref threadSet, _monitor);
                        exporter.ExportMailFolder(statistics);
                    }
                    // Runs for every folder, including ones that ValidFolder skipped.
                    MemoryUtils.FlushMemory(true);
                }

                // Reached only when every folder finished without an exception; the stored mail
                // ids are then handed to the monitor.
                if (_monitor != null)
                {
                    _monitor.ProcessStoredIds(statistics, MessageType.Mail);
                }
            }
            catch (Exception e)
            {
                // Errors are logged only when no stop was requested, and in both cases the
                // exception propagates to the caller.
                if (!Controller.Stop)
                {
                    _logger.Error(e, MigrationLogStatus.FolderProcessingError.ToString());
                }

                throw;
            }
            finally
            {
                threadSet.Clear();
            }
        }

        /// <summary>
        /// Process the tasks of the first folder
        /// </summary>
        /// <param name="folders">The folders</param>
        /// <param name="statistics">To update the folders statuses</param>
        private void ProcessTasks(IEnumerable<ExportFolder> folders, UserStatistics statistics)
        {
            HybridSet<string> threadSet = new HybridSet<string>(true);
            statistics.UpdateStatus(MigrationLogStatus.ProcessingContacts.ToString(), MigrationState.InProgress);
            try
            {
                foreach (var folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(MigrationLogStatus.ConversionStopped.ToString());
                    }

                    _logger.Info("Migrating contacts ('{0}')", string.IsNullOrEmpty(folder.GetVisibleURL()) ? "/" : folder.GetVisibleURL());
                    FolderItemExporter exporter = new FolderItemExporter(_configuration, folder, _user, ref threadSet);
                    exporter.ExportTasks(statistics);
                    MemoryUtils.FlushMemory(true);
                    // Only the first folder in the sequence is exported. An empty sequence exports
                    // nothing, although the status was already updated above.
                    break; // just need the first one
                }
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, MigrationLogStatus.ProcessingContactError.ToString());
                }

                throw;
            }
            finally
            {
                threadSet.Clear();
            }
        }

        /// <summary>
        /// Process the contacts of the folders, then their groups
        /// </summary>
        /// <param name="folders">The folders</param>
        /// <param name="statistics">To update the folders statuses</param>
        private void ProcessContacts(List<ExportFolder> folders, UserStatistics statistics)
        {
            HybridSet<string> threadSet = new HybridSet<string>(true);
            statistics.UpdateStatus(MigrationLogStatus.ProcessingcCalendar.ToString(), MigrationState.InProgress);
            try
            {
                // The first pass calls ExportContactsOrGroups with true for every folder. The
                // second pass below repeats the same folders with false, so no second-pass export
                // starts until all first-pass exports have finished.
                foreach (var folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(MigrationLogStatus.ConversionStopped.ToString());
                    }

                    _logger.Info("Migrating calendar ('{0}')", string.IsNullOrEmpty(folder.GetVisibleURL()) ? "/" : folder.GetVisibleURL());
                    FolderItemExporter exporter = new FolderItemExporter(_configuration, folder, _user, ref threadSet);
                    exporter.ExportContactsOrGroups(statistics, true);
                    MemoryUtils.FlushMemory(true);
                }

                // Uses the same stop check and logging as the first pass; only the flag differs.
                foreach (var folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(MigrationLogStatus.ConversionStopped.ToString());
                    }

                    _logger.Info("Migrating calendar ('{0}')", string.IsNullOrEmpty(folder.GetVisibleURL()) ? "/" : folder.GetVisibleURL());
                    FolderItemExporter exporter = new FolderItemExporter(_configuration, folder, _user, ref threadSet);
                    exporter.ExportContactsOrGroups(statistics, false);
                    MemoryUtils.FlushMemory(true);
                }
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, MigrationLogStatus.ProcessingCalenderError.ToString());
                }

                throw;
            }
            finally
            {
                threadSet.Clear();
            }
        }

        /// <summary>
        /// Process the Calendar folders
        /// </summary>
        /// <param name="folders">The folders</param>
        /// <param name="statistics">To update the folders statuses</param>
        private void ProcessCalendar(List<ExportFolder> folders, UserStatistics statistics)
        {
            HybridSet<string> threadSet = new HybridSet<string>(true);
            statistics.UpdateStatus(MigrationLogStatus.ProcessingcCalendar.ToString(), MigrationState.InProgress);
            try
            {
                foreach (var folder in folders)
                {
                    if (Controller.Stop)
                    {
                        throw new Exception(MigrationLogStatus.ConversionStopped.ToString());
                    }
                    // Exports only the first CalendarMain folder. If there is none, this loop
                    // exports nothing, and the second pass still runs when it is enabled.
                    if (folder.FolderType == MailFolderKind.CalendarMain)
                    {
                        _logger.Info("Migrating main calendar ('{0}')", string.IsNullOrEmpty(folder.GetVisibleURL()) ? "/" : folder.GetVisibleURL());
                        FolderItemExporter exporter = new FolderItemExporter(_configuration, folder, _user, ref threadSet);
                        exporter.ExportCalendarFolder(statistics);
                        MemoryUtils.FlushMemory(true);
                        break;
                    }
                }

                // Exports every Calendar-kind folder. The CalendarMain folder has a different
                // kind, so it is not exported twice. For example, folders [CalendarMain, Calendar,
                // Calendar] give three exports with the setting on and one with it off.
                if (_configuration.MigrateAllCalendars)
                {
                    foreach (var folder in folders)
                    {
                        if (Controller.Stop)
                        {
                            throw new Exception(MigrationLogStatus.ConversionStopped.ToString());
                        }

                        if (folder.FolderType == MailFolderKind.Calendar)
                        {
                            _logger.Info("Migrating calendar {0}", folder.GetVisibleURL());
                            FolderItemExporter exporter = new FolderItemExporter(_configuration, folder, _user, ref threadSet);
                            exporter.ExportCalendarFolder(statistics);
                        }
                        // Flushes after every folder in this pass, whether or not it matched.
                        MemoryUtils.FlushMemory(true);
                    }
                }
            }
            catch (Exception e)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(e, MigrationLogStatus.ProcessingCalenderError.ToString());
                }
                throw;
            }
            finally
            {
                threadSet.Clear();
            }
        }


        /// <summary>
        /// Decides whether a mail folder is exported, matching on its visible URL. The exclusion
        /// list is checked first and wins over every mode. A mode whose condition fails, or any
        /// MigrationFolders value not listed in the switch, reaches the debug log and returns
        /// false.
        /// </summary>
        private bool ValidFolder(ExportFolder folder)
        {
            string folderName = folder.GetVisibleURL();

            if (_configuration.ExcludedFolders.Contains(folderName))
            {
                return false;
            }

            switch (_configuration.MigrationFolders)
            {
                case MigrationFolders.All:
                    return true;
                case MigrationFolders.SpecifiedOnly:
                    // A folder absent from IncludedFolders is skipped under SpecifiedOnly, even if
                    // it is the inbox.
                    if (_configuration.IncludedFolders.Contains(folderName))
                    {
                        return true;
                    }
                    break;
                case MigrationFolders.NoInbox:
                    if(folder.FolderType != MailFolderKind.InboxMail)
                    {
                        return true;
                    }
                    break;
                case MigrationFolders.NoSent:
                    // Sent Mail
                    if (folder.FolderType != MailFolderKind.SentItems)
                    {
                        return true;
                    }
                    break;
                case MigrationFolders.NoInboxAndSent:
                    // Sent and Inbox mail
                    if (folder.FolderType != MailFolderKind.SentItems && folder.FolderType != MailFolderKind.InboxMail)
                    {
                        return true;
                    }
                    break;

                case MigrationFolders.InboxAndSent:
                    // Inbox and Sent mail
                    if (folder.FolderType == MailFolderKind.InboxMail
                        || folder.FolderType == MailFolderKind.SentItems)
                    {
                        return true;
                    }
                    break;

                case MigrationFolders.InboxOnly:
                    // Only inbox mail 
                    if (folder.FolderType == MailFolderKind.InboxMail)
                    {
                        return true;
                    }
                    break;
                case MigrationFolders.SentOnly:
                    // Only send mail 
                    if (folder.FolderType == MailFolderKind.SentItems)
                    {
                        return true;
                    }
                    break;

                case MigrationFolders.NoDeleted:
                    // Only DeletedItems-kind folders are dropped, and every other kind passes.
                    if (folder.FolderType != MailFolderKind.DeletedItems)
                    {
                        return true;
                    }
                    break;
            }

            _logger.Debug("Skipping the folder '{0}'", string.IsNullOrEmpty(folder.GetVisibleURL()) ? "/" : folder.GetVisibleURL());
            return false;
        }
    }
}
