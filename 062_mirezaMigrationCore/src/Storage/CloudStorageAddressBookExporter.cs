/*
 * Exports address books from cloud storage. For the export user and domain, it lists the metadata
 * objects under each prefix the storage service builds. It then loads each object as an
 * InternalAddressBook and records the book's name for the import user through
 * ItemExporterBase.SaveAddressBook. The storage service, ids and statistics come from the
 * CloudStorageExporter base, which the constructor sets up for StorageObjectType.AddressBooks.
 * Objects arrive in batches through a ListObjects callback.
 */
using System.Collections.Generic;
using NLog;
using mireza.Common;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageAddressBookExporter : CloudStorageExporter
    {
        public CloudStorageAddressBookExporter(Configuration configuration,
            UserConfiguration userConfiguration,
            UserStatistics userStatistics,
            CloudStorageService storageService)
            : base(
                configuration,
                userConfiguration,
                userStatistics,
                storageService,
                StorageObjectType.AddressBooks)
        { }

        private static readonly Logger logger = LogManager.GetLogger(nameof(CloudStorageAddressBookExporter));

        public void ProcessAddressBooks()
        {
            _userStatistics.UpdateStatus("Gathering address book to migrate...", MigrationState.InProgress);
            try
            {
                var prefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);
                foreach (var prefix in prefixes)
                {
                    _storageService.ListObjects(prefix, delegate (List<InternalCloudStorageObject> objects)
                    {
                        foreach (var o in objects)
                        {
                            ProcessAddressBookObject(o);
                        }
                    });
                }
            }
            catch (System.Exception e)
            {
                // A stop request reaches here as the exception thrown by ProcessAddressBookObject
                // and is rethrown without an error log. Other failures are logged first, and both
                // kinds propagate to the caller.
                if (!Controller.Stop)
                {
                    logger.Error(e, "Failed to process address book migration");
                }
                throw;
            }
        }

        private void ProcessAddressBookObject(InternalCloudStorageObject o)
        {
            // Checked for each object, so a stop takes effect between objects, even in the middle
            // of a listed batch.
            if (Controller.Stop)
            {
                throw new System.Exception("Migration stopped by user.");
            }
            var addressBook = GetObjectFromMetadata<InternalAddressBook>(o.Id);
            // An object whose metadata cannot be loaded is skipped with a warning instead of
            // failing the whole run.
            if (addressBook == null)
            {
                logger.Warn("Failed to load address book object from {0}", o.Url);
                return;
            }
            // Only the name is passed on; no other address book data is used here.
            ItemExporterBase.SaveAddressBook(_configuration, _importUserId, addressBook.Name);
            logger.Debug("Saved address book {0}", addressBook.Name);
        }
    }
}
