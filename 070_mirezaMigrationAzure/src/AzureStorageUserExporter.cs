/*
 * Exports one user's data from Azure storage. ProcessAccount calls ExportItemsPlatform, which goes
 * through the item kinds the user enabled in a fixed order. For each kind it builds an
 * AzureCloudStorageService tied to one StorageObjectType, wraps it in the matching cloud-storage
 * exporter, and calls Init and then that exporter's process method. The document exporter is kept
 * in a field because GetStream, which is handed to the monitor, reads file content through it. An
 * error in any kind is logged unless a stop was requested, then rethrown, so the kinds after it
 * are not run. Reprocessing of failed items goes to the base class's not-supported path.
 */
using mireza.Migration.Azure;
using System;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Azure
{
    /// <summary>
    /// Exports users based on Azure storage
    /// </summary>
    public class AzureStorageUserExporter : UserExporterBase
    {
        /// <summary>
        /// Assigned only in ProcessDocuments. The callback built in GetStream reads this field when
        /// the stream is read, not when GetStream is called, so the stream can fetch content only
        /// after document processing has created this exporter.
        /// </summary>
        CloudStorageDocumentExporter _driveExporter;

        /// <summary>
        /// Assigns the inherited static _logger, named after this class's full type name, once
        /// before any instance is used.
        /// </summary>
        static AzureStorageUserExporter()
        {
            _logger = LogManager.GetLogger(typeof(AzureStorageUserExporter).FullName);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="configuration"></param>
        public AzureStorageUserExporter(Configuration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Processes account
        /// </summary>
        /// <param name="statistics"></param>
        protected override void ProcessAccount(UserStatistics statistics)
        {
            ExportItemsPlatform(statistics);
        }

        /// <summary>
        /// Does nothing, so this exporter adds no platform-specific check before a user's migration
        /// goes ahead.
        /// </summary>
        protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
        {
        }


        /// <summary>
        /// Processes account failed items
        /// </summary>
        /// <param name="statistics"></param>
        protected override void ProcessAccountFailedItems(UserStatistics statistics)
        {
            // Failed items are not retried for this source; the call goes to the base helper for
            // unsupported reprocessing.
            ProcessFailedItemsNotSupported();
        }

        /// <summary>
        /// Exports each kind of item the user selected, in turn; a stop request ends the run
        /// between kinds.
        /// </summary>
        private void ExportItemsPlatform(UserStatistics statistics)
        {
            // The import monitor reads document content through this exporter.
            if (_monitor != null)
            {
                // Registered before any kind is exported. GetStream reads _driveExporter through
                // this instance, so documents must have been processed before the monitor asks for
                // a stream.
                _monitor.SourceStreamGetter = GetStream;
            }

            // Controller.Stop is checked before each kind. A stop request skips the kinds that
            // have not started yet, but it does not interrupt the one in progress here.
            if (_user.ProcessDocuments && !Controller.Stop)
            {
                // Documents run first, and this call also sets _driveExporter, which GetStream
                // depends on.
                ProcessDocuments(_user, statistics);
            }

            if (_user.ProcessMail && !Controller.Stop)
            {
                ProcessMail(_user, statistics);
            }

            if (_user.ProcessCalendar && !Controller.Stop)
            {
                ProcessCalendar(_user, statistics);
            }

            if (_user.ProcessContacts && !Controller.Stop)
            {
                ProcessContacts(_user, statistics);
            }

            if (_user.ProcessTasks && !Controller.Stop)
            {
                ProcessTask(_user, statistics);
            }

            if (_user.ProcessNotes && !Controller.Stop)
            {
                ProcessNote(_user, statistics);
            }
        }

        #region Documents
        private void ProcessDocuments(UserConfiguration userMigrationInfo, UserStatistics taskItem)
        {
            try
            {
                // Every service in this class gets the same configuration, the same true flag and
                // the same user; only the StorageObjectType changes. That lets each exporter read
                // its own object type.
                var azureCloudStorageService = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo,
                    StorageObjectType.Documents);

                // The document exporter, the mail exporter and the import monitor all receive
                // _monitor; the other exporters here do not.
                _driveExporter = new CloudStorageDocumentExporter(_configuration, userMigrationInfo, taskItem,
                    azureCloudStorageService, _monitor);

                // Init runs before processing for every exporter in this class.
                _driveExporter.Init();

                _driveExporter.ProcessDocuments();

            }
            catch (Exception ex)
            {
                // The error is not logged when a stop was requested. In both cases the exception
                // is rethrown, so ExportItemsPlatform runs no later kinds for this user.
                if (!Core.Controller.Stop)
                {
                    _logger.Error("User Migration Failed");
                }
                throw;
            }
        }
        #endregion
        #region Mail

        /// <summary>
        /// Process Mail
        /// </summary>
        private void ProcessMail(UserConfiguration userMigrationInfo, UserStatistics taskItem)
        {
            try
            {
                var azureCloudStorageService = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo, StorageObjectType.Mail);

                var exporter = new CloudStorageMailExporter(_configuration, userMigrationInfo, taskItem,
                    azureCloudStorageService, _monitor);

                exporter.Init();

                // The same mail exporter is given the object type to process, and here that is
                // Mail.
                exporter.ProcessMailOrChat(StorageObjectType.Mail);

            }
            catch (Exception ex)
            {
                if (!Core.Controller.Stop)
                {
                    _logger.Error("User Migration Failed");
                }
                throw;
            }
        }
        #endregion

        #region Calendar
        /// <summary>
        /// Process Calendar
        /// </summary>
        private void ProcessCalendar(UserConfiguration userMigrationInfo, UserStatistics taskItem)
        {
            try
            {
                // Calendars are exported before appointments, and each uses its own service
                // instance for its object type.
                var azureCloudStorageService = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo, StorageObjectType.Calendars);

                var cloudStorageCalendarExporter = new CloudStorageCalendarExporter(_configuration, userMigrationInfo,
                    taskItem, azureCloudStorageService);

                cloudStorageCalendarExporter.Init();

                cloudStorageCalendarExporter.ProcessCalendars();

                // This runs only if calendar export finished without throwing, because an
                // exception from the calendar step leaves the try block first.
                var azureCloudStorageServiceAppointment = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo,
                    StorageObjectType.Appointments);

                var cloudStorageAppointmentExporter = new CloudStorageAppointmentExporter(_configuration,
                    userMigrationInfo, taskItem, azureCloudStorageServiceAppointment);

                cloudStorageAppointmentExporter.Init();

                cloudStorageAppointmentExporter.ProcessAppointments();

            }
            catch (Exception ex)
            {
                if (!Core.Controller.Stop)
                {
                    _logger.Error("User Migration Failed");
                }
                throw;
            }
        }
        #endregion

        #region Contacts

        /// <summary>
        /// Process Contacts
        /// </summary>
        private void ProcessContacts(UserConfiguration userMigrationInfo, UserStatistics taskItem)
        {
            try
            {
                // Contact data is exported in four steps in this order: address books, groups,
                // group members, then contacts. Each step has its own service and exporter, and an
                // exception in one step stops the steps after it.
                var cloudStorageAddressBookService = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo,
                        StorageObjectType.AddressBooks);

                var cloudStorageAddressBookExporter = new CloudStorageAddressBookExporter(_configuration,
                    userMigrationInfo, taskItem, cloudStorageAddressBookService);

                cloudStorageAddressBookExporter.Init();

                cloudStorageAddressBookExporter.ProcessAddressBooks();

                // Groups are exported after address books have finished.
                var azureCloudStorageServiceGroup = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo, StorageObjectType.Groups);

                var cloudStorageGroupExporter = new CloudStorageGroupExporter(_configuration, userMigrationInfo,
                    taskItem, azureCloudStorageServiceGroup);

                cloudStorageGroupExporter.Init();

                cloudStorageGroupExporter.ProcessGroups();

                // Group members are exported after groups, then contacts run last.
                var azureCloudStorageServiceGroupMember = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo,
                    StorageObjectType.GroupMembers);

                var cloudStorageGroupMemberExporter = new CloudStorageGroupMemberExporter(_configuration,
                    userMigrationInfo, taskItem, azureCloudStorageServiceGroupMember);

                cloudStorageGroupMemberExporter.Init();

                cloudStorageGroupMemberExporter.ProcessGroupMembers();

                var azureCloudStorageService = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo, StorageObjectType.Contacts);

                var cloudStorageContactExporter = new CloudStorageContactExporter(_configuration, userMigrationInfo,
                    taskItem, azureCloudStorageService);

                cloudStorageContactExporter.Init();

                cloudStorageContactExporter.ProcessContacts();

            }
            catch (Exception ex)
            {
                if (!Core.Controller.Stop)
                {
                    _logger.Error("User Migration Failed");
                }
                throw;
            }
        }

        #endregion

        #region Tasks
        /// <summary>
        /// Process Tasks
        /// </summary>
        private void ProcessTask(UserConfiguration userMigrationInfo, UserStatistics taskItem)
        {
            try
            {

                // This follows the same pattern as the other kinds, using a single service and
                // exporter for StorageObjectType.Tasks.
                var azureCloudStorageService = new AzureCloudStorageService(
                    _configuration, true, userMigrationInfo, StorageObjectType.Tasks);

                var cloudStorageTaskExporter = new CloudStorageTaskExporter(_configuration, userMigrationInfo,
                    taskItem, azureCloudStorageService);

                cloudStorageTaskExporter.Init();

                cloudStorageTaskExporter.ProcessTasks();

            }
            catch (Exception ex)
            {
                if (!Core.Controller.Stop)
                {
                    _logger.Error("User Migration Failed");
                }
                throw;
            }
        }
        #endregion

        #region Notes
        /// <summary>
        /// Process Notes
        /// </summary>
        private void ProcessNote(UserConfiguration userMigrationInfo, UserStatistics taskItem)
        {
            try
            {
                // Notes are the last kind checked in ExportItemsPlatform.
                var azureCloudStorageService = new AzureCloudStorageService(_configuration,
                    true, userMigrationInfo, StorageObjectType.Notes);

                var cloudStorageNoteExporter = new CloudStorageNoteExporter(_configuration, userMigrationInfo,
                    taskItem, azureCloudStorageService);

                cloudStorageNoteExporter.Init();

                cloudStorageNoteExporter.ProcessNotes();

            }
            catch (Exception ex)
            {
                if (!Core.Controller.Stop)
                {
                    _logger.Error("User Migration Failed");
                }
                throw;
            }
        }
        #endregion


        /// <summary>
        /// Gets file stream
        /// </summary>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            // The temp path is taken from the storage context, using the application name, at the
            // moment GetStream is called. The options argument is not used.
            var filePath = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            // The lambda passes FileSourceStream's three arguments on to
            // _driveExporter.GetFileStream, adding the temp path chosen above and a 0. It reads
            // the field at call time, which is why document export has to come first.
            var ret = new FileSourceStream(filePath, (_, __, ___) => _driveExporter.GetFileStream
                (_, __, ___, filePath, 0));
            return ret;
        }
    }
}
