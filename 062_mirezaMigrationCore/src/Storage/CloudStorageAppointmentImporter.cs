/*
 * Copies one calendar's appointments from the import database into cloud storage as an ICS file
 * plus a JSON metadata file. ProcessAppointments reports status, then ProcessCalendar queries
 * entries by user and calendar name and loads each one. Appointments in the date range either get
 * a 201 "already exists" result, or are uploaded by SaveCalendarItemToStorage and get a 200
 * result. A failure on one item is logged and stored as a 500 result while the loop goes on; only
 * failures outside the per-item try, such as the query, become a CoreImportException.
 * SaveCalendarItemToStorage changes the appointment itself (title tag, sender domain) before
 * serialising it.
 */
using mireza.Common;
using mireza.Common.DI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageAppointmentImporter : CloudStorageImporter
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("AppointmentStorageReader");

        public CloudStorageAppointmentImporter(Configuration configuration,
                                               UserConfiguration userConfiguration,
                                               IUserStatistics userStatistics,
                                               CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Appointments, typeof(InternalAppointment))
        {
        }

        public void ProcessAppointments(InternalCalendar calendar)
        {
            logger.Debug("Processing Appointments for calendar: {0}", calendar.Name);
            _userStatistics.UpdateStatus("Reading appointments data for: " + calendar.Name, MigrationState.InProgress);

            ProcessCalendar(calendar);
        }

        private void ProcessCalendar(InternalCalendar o)
        {
            try
            {
                // The keys select rows by user Id and calendar name, so only this calendar's
                // entries are returned.
                Dictionary<string, object> values = new Dictionary<string, object>
                {
                    { "UserId", _userId },
                    { "CalendarName", o.Name }
                };

                var calendarItems = _dbAccess.GetEntries(values, false);
                logger.Debug("Number of calendar items found:{0}", calendarItems.Length);

                foreach (var i in calendarItems)
                {
                    // A new instance per entry keeps loaded state from carrying over between
                    // items.
                    var calItem = new InternalAppointment(_configuration, _userId);
                    try
                    {
                        // A failed Load becomes a DatabaseException. The per-item catch then
                        // records it as a 500 result and the loop continues with the next entry.
                        if (calItem.Load(i.Id))
                        {
                            // Appointments outside the configured range are skipped silently, with
                            // no result recorded.
                            if (AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, calItem))
                            {
                                // The existence check uses the start date and Id. On a hit,
                                // nothing is uploaded and the result carries code 201 with the
                                // date and subject as detail.
                                if (DoesItemAlreadyExist(calItem.StartDate, calItem.Id, StorageObjectType.Appointments))
                                {
                                    ItemResultsHelper.ProcessResults(_configuration,
                                                                     _dbAccess,
                                                                     _userStatistics,
                                                                     new BatchResult[] { new BatchResult(calItem.Id, 201, "Object already exists", $"Date: {calItem.StartDate}, Subject: {calItem.Title}") },
                                                                     MessageType.Appointment,
                                                                     new ImportMessageBase[] { new ImportMessageBase(calItem.Id, 0) },
                                                                     _userId,
                                                                     false,
                                                                     false);
                                }
                                else
                                {
                                    // This branch runs only when the appointment is not yet in
                                    // storage.
                                    logger.Debug("Saving item to cloud storage: {0}", i.Id);

                                    // Save item to the datastore container
                                    SaveCalendarItemToStorage(calItem);

                                    if (!String.IsNullOrWhiteSpace(calItem.RecurranceRule))
                                    {
                                        // The recurrence rule is only logged here; the ICS
                                        // creation in SaveCalendarItemToStorage works from the
                                        // whole appointment.
                                        logger.Debug("Processing Reccurrance Rule:", calItem.RecurranceRule);
                                    }

                                    // Reached only after both uploads succeed. If
                                    // SaveCalendarItemToStorage throws, this is skipped and the
                                    // catch records 500 instead.
                                    ItemResultsHelper.ProcessResults(_configuration,
                                                                 _dbAccess,
                                                                 _userStatistics,
                                                                 new BatchResult[] { new BatchResult(calItem.Id, 200, "Processed") },
                                                                 MessageType.Appointment,
                                                                 new ImportMessageBase[] { new ImportMessageBase(calItem.Id, 0) },
                                                                 _userId,
                                                                 false,
                                                                 false);
                                }
                            }
                        }
                        else
                        {
                            throw new DatabaseException("Unable to load the meta data from the import database for: " + i.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        // After an out-of-memory failure, memory is flushed before logging so that
                        // the loop can try the next item.
                        if (ex is OutOfMemoryException)
                        {
                            MemoryUtils.FlushMemory(true);
                        }

                        // The failure result records i.Id in two argument positions, followed by
                        // the exception and code 500.
                        logger.Warn("Unable to save the calendar item: {0}, Error: {1}", i.Id, ex.Message);

                        // Update message result - failure
                        ItemResult.SaveCalendarExportResult(_configuration,
                                                            _userStatistics,
                                                            i.Id,
                                                            _userId,
                                                            i.Id,
                                                            ex,
                                                            500);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only errors outside the per-item try reach here, such as GetEntries failing. The
                // original is kept as the inner exception.
                throw new CoreImportException($"Error processing calendar items: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Builds the storage references first, then alters the appointment (subject tag, sender
        /// domain), serialises it to ICS, and uploads the ICS file before the JSON metadata.
        /// Because the JSON is generated from the same altered object, the metadata matches the
        /// uploaded ICS. Errors are logged and rethrown, so ProcessCalendar records them as a 500
        /// result.
        /// </summary>
        private void SaveCalendarItemToStorage(InternalAppointment o)
        {
            try
            {
                logger.Debug("Attempting to save appointment:{0}", o.Id);
                Dictionary<string, string> metaData = new Dictionary<string, string>
                {
                    {  "CalendarName", o.CalendarName }
                };

                // The call passes true with an "ics" extension and the start date, and both File
                // and Json references are used below. The calendar importer passes false and uses
                // only Json.
                var saveReferences = BuildContentReferences(true,
                                                            o.Id,
                                                            StorageObjectType.Appointments,
                                                            "ics",
                                                            o.StartDate,
                                                            String.Empty,
                                                            StorageFileObjectType.None,
                                                            metaData,
                                                            string.Empty);

                // Note: Add the Toolkit tag, to track mail replaication in source server
                if (!String.IsNullOrEmpty(_configuration.AppointmentSubjectTag))
                {
                    // For example, title "Weekly sync" with tag "MIG" becomes "Weekly sync;MIG".
                    // The tag is appended before ICS creation, so both uploaded files carry it.
                    o.Title += ";" + _configuration.AppointmentSubjectTag;
                }

                // Since ICS items are UTC, and the item is already UTC we do not need to convert time.

                // before continuing, the appointment needs to be preped, by modifying attendees email address with the target domain...etc
                string fromAddress = o.FromAddress;
                // A property cannot be passed by ref, so FromAddress goes through a local and is
                // assigned back afterwards.
                DomainReplacer.ReplaceDomainAddreses(ref fromAddress, DomainReplacementType.Appointment, _configuration);
                o.FromAddress = fromAddress;

                // Now we can serialsie to the OS format
                ICalProcessor icalProcessor = new ICalProcessor();
                // A null result makes the method throw InvalidOperationException before any
                // upload, so neither file is written.
                var icsContract = icalProcessor.CreateICalObject(o);

                // Upload the ics content file
                if (icsContract != null)
                {
                    // The ICS file is uploaded first. If the JSON upload then fails, the ICS
                    // object already exists in storage.
                    _storageService.UploadObject(saveReferences.File, icsContract, true);

                    // Upolad the json meta.
                    // Only serialize the basic properties otherwise we do end up with:  types that exceed the allowed max json depth (64)
                    using (var jsonMetaData = _storageService.GenerateJsonMetaDataStream(o, Formatting.Indented, new ExcludeContentContractResolver()))
                    {
                        // The metadata stream is disposed by the using block once the upload
                        // returns.
                        _storageService.UploadObject(saveReferences.Json, jsonMetaData, false);
                    }
                }
                else
                {
                    throw new InvalidOperationException("Unable to create the ics content for appointment: " + o.Id);
                }
            }
            catch (Exception ex)
            {
                // Logged here and rethrown, so ProcessCalendar's per-item catch records the 500
                // result.
                logger.Error(ex, "Unable to save appointment. Id: {0} ", o.Id);
                throw;
            }
        }
    }
}
