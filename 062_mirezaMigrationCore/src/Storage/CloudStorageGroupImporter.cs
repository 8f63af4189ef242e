/*
 * Copies the groups of one address book from the local database into Cloud Storage as JSON
 * metadata objects and records a result for each group. The public ProcessGroups updates the
 * status and calls the private overload. That overload queries the entries for the current user
 * and address book, loads each one, and passes it to SaveGroup. SaveGroup skips groups that the
 * migration history already holds a result for and records them with status 201. Other groups are
 * uploaded and recorded with 200; a failure is recorded as 500 and not rethrown. Only uploaded
 * groups appear in the returned list. A group that fails to load aborts the whole address book.
 */
namespace mireza.Migration.Core.Storage
{
    using Common;
    using Common.DI;
    using Migration.Core;
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.Collections.Generic;

    /// <summary>Handles the import of groups into Cloud Storage.</summary>
    /// <seealso cref="CloudStorageImporter" />
    public class CloudStorageGroupImporter : CloudStorageImporter
    {
        public CloudStorageGroupImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Groups, typeof(InternalGroup)) { }

        private static readonly Logger _log = LogManager.GetLogger(nameof(CloudStorageGroupImporter));

        /// <summary>Processes the groups.</summary>
        /// <param name="addressBook"></param>
        public List<InternalGroup> ProcessGroups(InternalAddressBook addressBook)
        {
            _log.Debug("Processing AddressBook [{0}] groups...", addressBook.Name);
            _userStatistics.UpdateStatus($"Migrating AddressBook {addressBook.Name}", MigrationState.InProgress);
            return ProcessGroups(addressBook.Name);
        }

        /// <summary>Saves the address book groups to Cloud Storage.</summary>
        private List<InternalGroup> ProcessGroups(string addressBookName)
        {
            var groups = new List<InternalGroup>();
            InternalGroup group;

            string err;
            try
            {
                // Load all group ids.
                var where = new System.Collections.Generic.Dictionary<string, object> { { Constants.UserId, _userId }, { nameof(InternalGroup.AddressBook), addressBookName } };
                // The filter keeps only this user's groups of this address book.
                foreach (var k in _dbAccess.GetEntries(where, false))
                {
                    // Each entry gets a new instance because the returned list keeps a reference
                    // to every saved group. Reusing one object would leave all list entries
                    // pointing at the last group loaded.
                    group = new InternalGroup(_configuration, _userId);
                    // Deserialize and load the group.
                    if (group.Load(k.Id))
                    {
                        if (SaveGroup(group))
                        {
                            groups.Add(group);
                        }
                    }
                    else
                    {
                        // A load failure is fatal, unlike a save failure. The exception is caught
                        // below and wrapped, so the remaining entries are skipped and the groups
                        // already saved are not returned.
                        throw new DatabaseException($"The InternalGroup with id [{k.Id}] could not be loaded.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the DatabaseException above, is logged and rethrown
                // as a CoreImportException whose message ends with the inner message.
                err = "Error processing AddressBook groups: " + ex.Message;
                _log.Error(ex, err);
                throw new CoreImportException(err, ex);
            }

            return groups;
        }

        /// <summary>Saves the group to Cloud Storage.</summary>
        private bool SaveGroup(InternalGroup group)
        {
            var save = false;
            try
            {
                // A group with an existing history result is logged as an ignored deleted item. It
                // is reported with 201 but returns false, so it is left out of the returned list
                // and no metadata is uploaded for it.
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, group.Id))
                {
                    _log.Debug("Ignoring deleted item Id=[{0}]", group.Id);
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(group.Id, 201, _userId) }, MessageType.Group, new ImportMessageBase[] { new ImportMessageBase(group.Id, 0) }, _userId, false, false, true);
                }
                else
                {
                    // The upload runs before the 200 result is recorded. If the upload throws, the
                    // catch records 500 instead, and save stays false.
                    SaveTemporaryMetaDataFile(group);
                    ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(group.Id, 200, _userId) }, MessageType.Group, new ImportMessageBase[] { new ImportMessageBase(group.Id, 0) }, _userId, false, false, true);
                    save = true;
                }
            }
            catch (Exception ex)
            {
                // This catch also covers failures in the history lookup and in recording results.
                // The error is stored as a 500 result rather than rethrown, so one bad group does
                // not stop the loop over the others.
                ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new[] { new BatchResult(group.Id, 500, ex.Message) }, MessageType.Group, _userId);
            }
            return save;
        }

        /// <summary>Saves the temporary meta data file.</summary>
        private void SaveTemporaryMetaDataFile(InternalGroup group)
        {
            try
            {
                _log.Debug("Saving Group metadata temporary file for Id=[{0}]", group.Id);
                // With hasContent false only a JSON reference is built and refs.File stays null,
                // so only the metadata object is uploaded.
                var refs = BuildContentReferences(false, group.Id, StorageObjectType.Groups);
                using (var metadataStream = _storageService.GenerateJsonMetaDataStream(group, Formatting.Indented))
                {
                    _storageService.UploadObject(refs.Json, metadataStream, false);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error saving Group metadata temporary file for Id=[{0}].", group.Id);
                // Rethrown after logging so that SaveGroup records the group as failed.
                throw;
            }
        }
    }
}
