/*
 * Reads one user's appointment metadata from cloud storage and hands each appointment to a
 * per-item exporter that saves it. ProcessAppointments builds listing prefixes bounded by the
 * configured appointment date range, lists each prefix, and feeds every returned batch to
 * ProcessCloudStorageObject. That method checks the stop flag, deserialises the metadata, skips
 * Ids already seen in _exportedIds, filters on date range, and saves through a disposable
 * CloudStorageItemExporter. _exportedIds and _userMapKey are set at the start of
 * ProcessAppointments, so items are only processed from inside that call.
 */
using mireza.Common;
using mireza.Common.DI;
using System;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageAppointmentExporter : CloudStorageExporter
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("CloudStorageAppointmentExporter");

        private string _userMapKey;

        public CloudStorageAppointmentExporter(Configuration configuration,
                                               UserConfiguration userConfiguration,
                                               UserStatistics userStatistics,
                                               CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Appointments)
        {
        }

        public void ProcessAppointments()
        {
            _userStatistics.UpdateStatus("Saving Appointments", MigrationState.InProgress);

            // A fresh set per run, so Ids from an earlier run cannot suppress items. The finally
            // block clears it again.
            _exportedIds = new HybridSet<string>(true);

            try
            {
                _userMapKey = (_exportUserId + "@" + _exportDomainName).ToLowerInvariant();

                // Prefixes are narrowed by the configured from/to dates, but each item is still
                // checked against the range in ProcessCloudStorageObject.
                var prefixList = _storageService.BuildMetadataListPrefixes(_exportUserId,
                                                                           _exportDomainName,
                                                                           _objectType,
                                                                           _configuration.AppointmentsFromDate,
                                                                           _configuration.AppointmentsToDate);

                foreach (string p in prefixList)
                {
                    _storageService.ListObjects(p, o =>
                    {
                        foreach (var item in o)
                        {
                            ProcessCloudStorageObject(item);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // When a stop was requested, the exception is usually the cancellation raised per
                // item, so it is rethrown without an error log.
                if (!Controller.Stop)
                {
                    logger.Error(ex, "Unable to process appointments");
                }

                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }

        private void ProcessCloudStorageObject(InternalCloudStorageObject o)
        {
            // Checked per item so that cancellation can interrupt a batch. The exception leaves
            // the ListObjects callback and ends ProcessAppointments.
            if (Controller.Stop)
            {
                throw new CoreExportException("Export stop detected, user cancelled export");
            }

            var calItem = GetObjectFromMetadata<InternalAppointment>(o.Id);

            if (calItem == null)
            {
                logger.Warn("Unable to deserialse the appointment, please review the associated Json file: {0}", o.Url);
                return;
            }

            // The set's Add returning false is used to export each appointment Id only once per
            // run, even when it appears under several prefixes.
            if (!_exportedIds.Add(calItem.Id))
            {
                return;
            }

            if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, calItem))
            {
                return;
            }

            var ctx = new CloudStorageItemExporter(_configuration,
                                                   _userConfiguration,
                                                   _userStatistics,
                                                   calItem.Id,
                                                   MessageType.Appointment);

            // The using block disposes the item exporter even when SaveAppointment throws.
            using (ctx)
            {
                ctx.SaveAppointment(o, calItem, GetRepeatingItemContent, _userMapKey);
            }
        }
    }
}
