/*
 * Uploads group members as JSON metadata objects, but only members of the groups passed in.
 * GetMembers loads every member entry of the user from the database once. ImportGroupMembers then
 * goes through each group, picks the members whose GroupId equals that group's id, and uploads
 * each one through SaveGroupMember. Each member's JSON metadata carries its owning group id under
 * the owner-id key. When one member fails, a 500 group import result is recorded and the loop
 * moves on to the next member.
 */
namespace mireza.Migration.Core.Storage
{
    using Common;
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Handles the import of Group Members into Cloud Storage.</summary>
    /// <seealso cref="CloudStorageImporter" />
    public class CloudStorageGroupMemberImporter : CloudStorageImporter
    {
        public CloudStorageGroupMemberImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.GroupMembers, typeof(InternalGroupMember)) { }

        private static readonly Logger _log = LogManager.GetLogger(nameof(CloudStorageGroupMemberImporter));

        /// <summary>Imports Group Members into Cloud Storage.</summary>
        public void ProcessGroupMembers(List<InternalGroup> groups)
        {
            _log.Debug("Importing Group Members...");
            _userStatistics.UpdateStatus($"Migrating Group Members", MigrationState.InProgress);
            ImportGroupMembers(groups);
        }

        /// <summary>Processes the members of the given groups.</summary>
        private void ImportGroupMembers(List<InternalGroup> groups)
        {
            // All members are loaded once, outside the loop, and filtered in memory for each
            // group. For example, 3 groups and 100 members means 300 GroupId comparisons and a
            // single database query.
            var allMembers = GetMembers();
            foreach (var group in groups)
            {
                _log.Debug("Processing members for Group Id=[{0}].", group.Id);
                // Members whose group is not in the list are never uploaded. A group listed twice
                // has its members uploaded twice, because nothing here removes duplicates. Equals
                // is an ordinal, case-sensitive comparison.
                foreach (var groupMember in allMembers.Where(m => m.GroupId.Equals(group.Id)))
                {
                    try
                    {
                        SaveGroupMember(groupMember);
                    }
                    catch (Exception ex)
                    {
                        // The result is recorded without an item id, and the exception message is
                        // inserted into the error text.
                        ItemResult.SaveGroupImportResult(_configuration, _userStatistics, null, _userId, string.Format(Constants.ErrorImportingGroupMemberId, ex.Message), ex, 500);
                    }
                }
            }
        }

        /// <summary>Loads the user's group members from the database.</summary>
        private List<InternalGroupMember> GetMembers()
        {
            var members = new List<InternalGroupMember>();
            InternalGroupMember member;
            var where = new System.Collections.Generic.Dictionary<string, object> { { Constants.UserId, _userId } };
            foreach (var k in _dbAccess.GetEntries(where, false))
            {
                member = new InternalGroupMember(_configuration, _userId);
                member.Load(k.Id);
                members.Add(member);
            }
            return members;
        }

        /// <summary>Saves the group member to Cloud Storage.</summary>
        private void SaveGroupMember(InternalGroupMember member)
        {
            try
            {
                _log.Debug("Saving GroupMember metadata temporary file for Id=[{0}]", member.Id);
                // This extra metadata entry links the member's JSON object to its owning group.
                var metadata = new System.Collections.Generic.Dictionary<string, string>
                {
                    { Constants.CloudStorageOwnerId, member.GroupId }
                };
                // With hasContent false only a JSON reference is built. The extra metadata is
                // merged into its dictionary with Add, so a key that clashes with one of the
                // default keys would throw.
                var refs = BuildContentReferences(false, member.Id, StorageObjectType.GroupMembers, null, default, string.Empty, StorageFileObjectType.None, metadata);
                using (var metadataStream = _storageService.GenerateJsonMetaDataStream(member, Formatting.Indented))
                {
                    _storageService.UploadObject(refs.Json, metadataStream, false);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Error saving Group Member metadata temporary file for Id=[{0}].", member.Id);
                // Rethrown after logging so that ImportGroupMembers records the failure and moves
                // on to the next member.
                throw;
            }
        }
    }
}
