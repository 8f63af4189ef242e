/*
 * Uploads address books to cloud storage. GetAddressBooks loads every stored InternalAddressBook
 * whose UserId matches this importer's user. ProcessAddressBook serializes one address book as
 * JSON metadata and uploads it to the Json reference built for its id. The storage service,
 * database accessor and ids come from the CloudStorageImporter base, which the constructor sets up
 * for StorageObjectType.AddressBooks.
 */
using System;
using System.Collections.Generic;
using NLog;
using mireza.Common;

namespace mireza.Migration.Core.Storage
{
    public class CloudStorageAddressBookImporter : CloudStorageImporter
    {
        public CloudStorageAddressBookImporter(Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            CloudStorageService storageService)
            : base(
                configuration,
                userConfiguration,
                userStatistics,
                storageService,
                StorageObjectType.AddressBooks,
                typeof(InternalAddressBook))
        { }

        private static readonly Logger logger = LogManager.GetLogger(nameof(CloudStorageAddressBookImporter));

        public List<InternalAddressBook> GetAddressBooks()
        {
            var list = new List<InternalAddressBook>();
            // Each matching entry is reloaded by id into a new object. With no matches, the result
            // is an empty list, not null.
            foreach (var entry in _dbAccess.GetEntries(nameof(InternalAddressBook.UserId), _userId))
            {
                var addressBook = new InternalAddressBook(_configuration, _userId);
                addressBook.Load(entry.Id);
                list.Add(addressBook);
            }
            return list;
        }

        public void ProcessAddressBook(InternalAddressBook addressBook)
        {
            try
            {
                logger.Debug("Processing address book {0}", addressBook.Id);
                var contentReferences = BuildContentReferences(false, addressBook.Id, StorageObjectType.AddressBooks);
                // The metadata stream is disposed once the upload returns or throws.
                using (var stream = _storageService.GenerateJsonMetaDataStream(addressBook))
                {
                    _storageService.UploadObject(contentReferences.Json, stream, false);
                }
            }
            catch (Exception exception)
            {
                // Failures are logged with the address book id and rethrown unchanged, so the
                // caller decides whether to continue.
                logger.Error(exception, "Failed to process address book {0}", addressBook.Id);
                throw;
            }
        }
    }
}
