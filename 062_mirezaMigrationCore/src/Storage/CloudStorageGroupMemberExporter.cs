namespace mireza.Migration.Core.Storage
{
    using mireza.Common;
    using NLog;

    /// <summary> Handles the export of Group Members from Cloud Storage.</summary>
    /// <seealso cref="CloudStorageExporter" />
    public class CloudStorageGroupMemberExporter : CloudStorageExporter
    {
        public CloudStorageGroupMemberExporter(Configuration configuration, UserConfiguration userConfiguration, UserStatistics userStatistics, CloudStorageService storageService) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.GroupMembers) { }

        private static readonly Logger _log = LogManager.GetLogger(nameof(CloudStorageGroupMemberExporter));

        /// <summary>Exports all Group Members from Cloud Storage.</summary>
        public void ProcessGroupMembers()
        {
            _userStatistics.UpdateStatus("Exporting Group Members", MigrationState.InProgress);
            _log.Info("Exporting Group Members from Cloud Storage...");
            // The set is rebuilt on every call, so dedupe state does not carry over between runs.
            _exportedIds = new HybridSet<string>(true);

            try
            {
                var prefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);
                foreach (var prefix in prefixes)
                {
                    _storageService.ListObjects(prefix, ProcessObjects, true);
                }
            }
            catch (System.Exception ex)
            {
                // A cancellation is rethrown without an error log so a stop is not reported as a
                // failure.
                if (!Controller.Stop)
                {
                    _log.Error(ex, "Error exporting Group Members!");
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
            // Throwing rather than returning unwinds the listing callback and ends the whole
            // export.
            if (Controller.Stop)
            {
                throw new System.Exception(Constants.ProcessingThreadWasCancelled);
            }

            InternalGroupMember memberItem;

            // Load Group Member from temporary metadata file.
            memberItem = GetObjectFromMetadata<InternalGroupMember>(internalObject.Id);
            if (memberItem == null)
            {
                _log.Warn("Error instantiating Group Member from temporary metadata file: {0}", internalObject.Url);
                return;
            }

            if (string.IsNullOrEmpty(memberItem.Id))
            {
                _log.Warn("Cannot create a Group Member with no id!");
                return;
            }

            _log.Debug(string.Format(Constants.ProcessingGroupMemberId, memberItem.Id));

            // Owner Groups were backed up like: 0333ab08928560a786220db16b39c751fa0d1d78ea9dd2025cfe923e1e96437cUsr
            // Need to recover the Owner group id by removing the user id and renaming.
            // Do this before creating the member so the RecipientProvider logic will find the owner group.
            try
            {
                // If GroupId is null this throws and the member is recorded as a 500 result
                // instead of being saved.
                var memberGroupId = memberItem.GroupId.TrimFromEnd(_exportUserIdSuffix);
                memberItem.GroupId = BuildIdWithUserId(memberGroupId);
                // Saving here, before the member itself is created, lets the owner group be found
                // under its rewritten id.
                memberItem.Save();
            }
            catch (System.Exception ex)
            {
                _log.Warn(ex, string.Format(Constants.ErrorProcessingGroupMemberId, memberItem.Id));
                // Failures are recorded per member and not rethrown, so the listing continues.
                ItemResult.SaveGroupExportResult(_configuration, _userStatistics, memberItem.Id, _userConfiguration.ImportName, "Member Processing Failed", ex, 500);
            }
        }
    }
}
