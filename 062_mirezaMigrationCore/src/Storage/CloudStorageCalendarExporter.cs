/*
 * Reads one user's calendar metadata from cloud storage, saves the calendars selected for
 * migration, and returns their names. ProcessCalendars lists each prefix and routes each batch
 * through ProcessCloudStorageList to ProcessCloudStorageObject. That method checks the stop flag,
 * deserialises the metadata, and saves the main calendar, or every calendar when
 * MigrateAllCalendars is set. Saved names build up in _processedCalendars, which belongs to the
 * instance and is returned by reference.
 */
using mireza.Common;
using mireza.Common.DI;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageCalendarExporter : CloudStorageExporter
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("CloudStorageCalendarExporter");
        /// <summary>
        /// Names of saved calendars, appended in listing order. Repeated calls on one instance keep
        /// adding to the same list.
        /// </summary>
        private readonly List<string> _processedCalendars = new List<string>();

        public CloudStorageCalendarExporter(Configuration configuration,
                                            UserConfiguration userConfiguration,
                                            UserStatistics userStatistics,
                                            CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Calendars)
        {
        }

        public List<string> ProcessCalendars()
        {
            _userStatistics.UpdateStatus("Saving Calendar", MigrationState.InProgress);

            try
            {
                // Unlike appointments, the calendar prefixes take no date bounds.
                var prefixList = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);

                foreach (string p in prefixList)
                {
                    _storageService.ListObjects(p, ProcessCloudStorageList);
                }
            }
            catch (Exception ex)
            {
                // A requested stop surfaces as the cancellation exception from
                // ProcessCloudStorageObject, which is rethrown without an error log.
                if (!Controller.Stop)
                {
                    logger.Error(ex, "Unable to process calendars");
                }

                throw;
            }

            return _processedCalendars;
        }

        private void ProcessCloudStorageList(List<InternalCloudStorageObject> cloudObjectList)
        {
            foreach (var o in cloudObjectList)
            {
                ProcessCloudStorageObject(o);
            }
        }

        private void ProcessCloudStorageObject(InternalCloudStorageObject o)
        {
            if (Controller.Stop)
            {
                // Checked per calendar. The exception escapes the ListObjects callback and ends
                // ProcessCalendars.
                throw new Exception("Export stop detected, user cancelled export");
            }

            var calObject = GetObjectFromMetadata<InternalCalendar>(o.Id);

            if (calObject == null)
            {
                logger.Warn("Unable to de-serialise calendar object. You should manually review the meta file: {0}", o.Url);
                return;
            }

            // Status is updated for every deserialised calendar, including ones the next check
            // skips. Only the main calendar, or all of them with MigrateAllCalendars, go on to be
            // saved.
            _userStatistics.UpdateStatus(string.Format("Exporting calendar {0}", calObject.Name), MigrationState.InProgress);

            // Skip content types we do not want to migrate
            if (calObject.Name.Equals(InternalCalendar.MAIN_CALENDAR) || _configuration.MigrateAllCalendars)
            {
                logger.Debug("Saving calendar object {0}", calObject.Name);

                if (!_configuration.MigrateCalendarACLs)
                {
                    // With ACL migration off, shared users are replaced by an empty list before
                    // Save, so no sharing entries are carried over.
                    calObject.SharedUsers = new List<string>();
                }

                calObject.Save();
                // The name is recorded only after Save returns. If Save throws, the exception
                // aborts the listing.
                _processedCalendars.Add(calObject.Name);

                logger.Debug("Saved calendar object {0}", calObject.Name);
            }
        }
    }
}
