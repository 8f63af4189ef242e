/*
 * Reads one user's contact metadata from cloud storage and saves each distinct contact through a
 * per-item exporter. ProcessContacts starts a fresh Id set, lists every prefix, and passes each
 * batch through ProcessCloudStorageList to ProcessCloudStorageObject. That method checks the stop
 * flag, deserialises the contact, skips contacts without an Id or with an Id already seen, and
 * saves the rest with a disposable CloudStorageItemExporter. The set is created in
 * ProcessContacts, so items are processed only from inside that call.
 */
using mireza.Common;
using mireza.Common.DI;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageContactExporter : CloudStorageExporter
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("CloudStorageContactExporter");

        public CloudStorageContactExporter(Configuration configuration,
                                           UserConfiguration userConfiguration,
                                           UserStatistics userStatistics,
                                           CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Contacts)
        {
        }

        public void ProcessContacts()
        {
            _userStatistics.UpdateStatus("Saving contact data", MigrationState.InProgress);

            logger.Info("Saving contact items");

            // A new set per call makes de-duplication span all prefixes of this run only.
            _exportedIds = new HybridSet<string>(true);

            try
            {
                var prefixList = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);

                foreach (string p in prefixList)
                {
                    _storageService.ListObjects(p, ProcessCloudStorageList);
                }
            }
            catch (Exception ex)
            {
                // A requested stop surfaces as the cancellation exception, which is rethrown
                // without an error log.
                if (!Controller.Stop)
                {
                    logger.Error(ex, "Unable to process contacts");
                }

                throw;
            }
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
                // Checked per contact. The exception escapes the ListObjects callback and ends
                // ProcessContacts.
                throw new Exception("Export stop detected, user cancelled export");
            }

            var contact = GetObjectFromMetadata<InternalContact>(o.Id);

            if (contact == null)
            {
                logger.Warn("Unable to de-serialise the contact. You should manually review the meta file: {0}", o.Url);
                return;
            }

            // A contact without an Id cannot be de-duplicated or keyed for the item exporter, so
            // it is skipped with a warning.
            if (String.IsNullOrEmpty(contact.Id))
            {
                logger.Warn("Contact found but has on Id, please review the associated Json file");
                return;
            }

            // The set's Add returning false is used to save each contact Id only once per run.
            if (!_exportedIds.Add(contact.Id))
            {
                return;
            }

            var ctx = new CloudStorageItemExporter(_configuration,
                                                   _userConfiguration,
                                                   _userStatistics,
                                                   contact.Id,
                                                   MessageType.Contact);

            // The using block disposes the exporter even when SaveContact throws.
            using (ctx)
            {
                ctx.SaveContact(contact);
            }
        }
    }
}
