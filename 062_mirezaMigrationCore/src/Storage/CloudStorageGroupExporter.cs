/*
 * Reads group metadata objects back out of Cloud Storage and hands each group to an item exporter
 * that saves it. ProcessGroups empties the set of exported ids, builds list prefixes from the
 * export user, export domain and object type, and asks the storage service to list each prefix,
 * passing ProcessObjects as the callback for every batch. ProcessObject loads the group from its
 * metadata, skips groups that cannot be read or have no id, qualifies the id with the user id,
 * drops duplicates, and saves the group through a CloudStorageItemExporter. A stop request ends
 * the whole run by throwing from inside the callback.
 */
namespace mireza.Migration.Core.Storage
{
    using mireza.Common;
    using NLog;

    /// <summary> Handles the export of Cloud Storage groups.</summary>
    /// <seealso cref="CloudStorageExporter" />
    public class CloudStorageGroupExporter : CloudStorageExporter
    {
        public CloudStorageGroupExporter(Configuration configuration, UserConfiguration userConfiguration, UserStatistics userStatistics, CloudStorageService storageService) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Groups) { }

        private static readonly Logger _log = LogManager.GetLogger(nameof(CloudStorageGroupExporter));

        /// <summary>Exports Groups from Cloud Storage.</summary>
        public void ProcessGroups()
        {
            _userStatistics.UpdateStatus("Exporting Groups", MigrationState.InProgress);
            _log.Info("Exporting Groups from Cloud Storage...");
            // The set is rebuilt on each call, so duplicates are only detected within one export
            // run.
            _exportedIds = new HybridSet<string>(true);

            try
            {
                var prefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);
                foreach (var prefix in prefixes)
                {
                    // ProcessObjects runs inside ListObjects. An exception it throws, including
                    // the cancellation below, comes back out through this call into the catch.
                    _storageService.ListObjects(prefix, ProcessObjects, true);
                }
            }
            catch (System.Exception ex)
            {
                // After a stop request the exception is the expected cancellation, so it is not
                // logged as an error. It is rethrown in both cases, so the caller always learns
                // the run ended.
                if (!Controller.Stop)
                {
                    _log.Error(ex, "Error exporting Groups!");
                }
                throw;
            }
        }

        /// <summary>Processes the list of objects.</summary>
        private void ProcessObjects(System.Collections.Generic.List<InternalCloudStorageObject> objects)
        {
            foreach (var o in objects)
            {
                ProcessObject(o);
            }
        }

        /// <summary>Process the specified object.</summary>
        private void ProcessObject(InternalCloudStorageObject internalObject)
        {
            if (Controller.Stop)
            {
                // Throwing, not returning, is what abandons the rest of the batch and every
                // remaining prefix.
                throw new System.Exception(Constants.ProcessingThreadWasCancelled);
            }

            var groupItem = GetObjectFromMetadata<InternalGroup>(internalObject.Id);
            if (groupItem == null)
            {
                _log.Warn("Error instantiating group from temporary metadata file: {0}", internalObject.Url);
                return;
            }

            if (string.IsNullOrEmpty(groupItem.Id))
            {
                _log.Warn("Cannot create a group with no id!");
                return;
            }

            // The dedupe key is the user-qualified id. A group whose raw id appears under two
            // prefixes is saved only the first time.
            var itemId = BuildIdWithUserId(groupItem.Id);

            // Dedupe.
            if (!_exportedIds.Add(itemId))
            {
                return;
            }

            // The id is rewritten only after the dedupe check passes, so the saved group and its
            // item exporter both carry the qualified id.
            groupItem.Id = itemId;

            // The exporter is created and disposed once per group.
            using (var ie = new CloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, groupItem.Id, MessageType.Group))
            {
                ie.SaveGroup(groupItem);
            }
        }
    }
}
