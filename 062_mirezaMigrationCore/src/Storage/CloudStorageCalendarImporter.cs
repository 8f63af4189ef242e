/*
 * Copies one user's calendar definitions from the import database into cloud storage as JSON
 * metadata and returns the calendars it uploaded. ProcessCalendars loads each entry for the user,
 * skips calendars already present in storage, and calls SaveCalendarToStorage, which rewrites the
 * domains of shared-user entries before serialising. Any failure, including one on a single
 * calendar, stops the loop and is rethrown as a CoreImportException carrying the outer and inner
 * messages.
 */
using mireza.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageCalendarImporter : CloudStorageImporter
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("CloudStorageCalendarImporter");

        public CloudStorageCalendarImporter(Configuration configuration,
                                            UserConfiguration userConfiguration,
                                            IUserStatistics userStatistics,
                                            CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Calendars, typeof(InternalCalendar))
        {
        }

        public List<InternalCalendar> ProcessCalendar()
        {
            logger.Info("Processing contact items");
            _userStatistics.UpdateStatus("Reading calendar data", MigrationState.InProgress);

            return ProcessCalendars();
        }

        private List<InternalCalendar> ProcessCalendars()
        {
            InternalCalendar o;

            var calendarItems = new List<InternalCalendar>();

            try
            {
                // Entries are selected by user Id alone, so every calendar of the user is visited.
                var entries = _dbAccess.GetEntries("UserId", _userId);

                foreach (var i in entries)
                {
                    o = new InternalCalendar(_configuration, _userId);
                    o.Load(i.Id);

                    // Calendars have no start date, so null is passed and the check relies on the
                    // Id.
                    if (!DoesItemAlreadyExist(null, o.Id, StorageObjectType.Calendars))
                    {
                        logger.Debug("Saving calendar '{0}' to storage", o.Name);

                        // Save the item
                        SaveCalendarToStorage(o);
                        // Added only after the upload succeeds. Calendars already in storage are
                        // left out of the returned list.
                        calendarItems.Add(o);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message joins the outer and inner texts. For example, "Timeout" with inner
                // "Socket closed" gives "Timeout:Socket closed", which fills the {0} slot in both
                // the log and the exception.
                var strError = new StringBuilder();
                strError.Append(ex.Message);

                if (ex.InnerException != null)
                {
                    strError.Append(':');
                    strError.Append(ex.InnerException.Message);
                }

                const string LOG_MSG = "Error processing calendar items{0}";

                logger.Error(ex, LOG_MSG, strError);

                throw new CoreImportException(String.Format(LOG_MSG, strError), ex);
            }

            return calendarItems;
        }

        private void SaveCalendarToStorage(InternalCalendar o)
        {
            try
            {
                logger.Debug("Attempting to save object child item. Id: {0}", o.Id);

                // Passing false and using only the Json reference, since calendars have no content
                // file.
                var saveReferences = BuildContentReferences(false, o.Id, StorageObjectType.Calendars);

                if (!_configuration.MigrateCalendarACLs)
                {
                    // Setting this to null skips the domain rewrite below, and the calendar is
                    // serialised without shared users.
                    o.SharedUsers = null;
                }

                if (o.SharedUsers != null)
                {
                    // Updated domains
                    var domainReplacedSharedUsers = new List<String>();

                    foreach (var u in o.SharedUsers)
                    {
                        // Entries that parse get their email domain replaced and are written back
                        // via ToString. Entries FromString returns null for are kept verbatim, so
                        // the list keeps its count and order.
                        var su = SharedUser.FromString(u);

                        if (su != null)
                        {
                            string emailAddress = su.EmailAddress;
                            // A property cannot be passed by ref, so the address is copied to a
                            // local and assigned back afterwards.
                            DomainReplacer.ReplaceDomainAddreses(ref emailAddress, DomainReplacementType.Appointment, _configuration);
                            su.EmailAddress = emailAddress;

                            domainReplacedSharedUsers.Add(su.ToString());
                        }
                        else
                        {
                            domainReplacedSharedUsers.Add(u);
                        }
                    }

                    o.SharedUsers = domainReplacedSharedUsers;
                }

                var jsonMetaData = _storageService.GenerateJsonMetaDataStream(o, Formatting.Indented);

                // Upolad the json meta.
                using (jsonMetaData)
                {
                    // The stream is disposed by the using block after the upload.
                    _storageService.UploadObject(saveReferences.Json, jsonMetaData, false);
                }
            }
            catch (Exception ex)
            {
                // Rethrown so that ProcessCalendars stops and wraps the error.
                logger.Error(ex, "Unable to save object's child item, Failed with error. Id: {0}", o.Id);
                throw;
            }
        }
    }
}
