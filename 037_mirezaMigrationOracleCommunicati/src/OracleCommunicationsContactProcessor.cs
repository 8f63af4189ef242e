/*
 * Saves contacts, contact groups and group members and records each outcome as an export result
 * against the user's import name. Each save method persists the item first and then writes a
 * success result, so an exception from Save leaves no success record and reaches the caller.
 * TrackFailure and TrackWarning only write results, carrying the caught exception or a
 * caller-supplied message. All methods use the statistics, configuration and user configuration
 * given to the constructor.
 */
namespace mireza.Migration.Oracle.Communications
{
    using System;

    using mireza.Common;
    using mireza.Migration.Core;

    public class OracleCommunicationsContactProcessor : IOracleCommunicationsContactProcessor
    {
        private IUserStatistics _userStatistics;

        private Configuration _configuration;

        private UserConfiguration _userConfiguration;

        public OracleCommunicationsContactProcessor(IUserStatistics userStatistics, Configuration configuration, UserConfiguration userConfiguration)
        {
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

            this._userStatistics = userStatistics;
            this._configuration = configuration;
            this._userConfiguration = userConfiguration;
        }

        public void SaveContact(InternalContact contact)
        {
            contact.Save();

            // The result is keyed by the contact Id while the message names it by display name.
            ItemResult.SaveContactExportResult(
                this._configuration,
                this._userStatistics,
                contact?.Id,
                this._userConfiguration.ImportName,
                "Successfully exported address book entry: " + contact?.DisplayName,
                null,
                ItemResult.RESULT_SUCCESS);
        }

        public void TrackFailure(InternalContact contact, Exception ex)
        {
            // contact may be null; the result then has a null Id and the message ends with an
            // empty name.
            ItemResult.SaveContactExportResult(
                this._configuration,
                this._userStatistics,
                contact?.Id,
                this._userConfiguration.ImportName,
                "Failed to export address book entry: " + contact?.DisplayName,
                ex,
                ItemResult.RESULT_FAILURE);
        }

        public void TrackWarning(InternalContact contact, string message)
        {
            // The caller's message is stored as given, without a prefix or an exception.
            ItemResult.SaveContactExportResult(
                this._configuration,
                this._userStatistics,
                contact?.Id,
                this._userConfiguration.ImportName,
                message,
                null,
                ItemResult.RESULT_WARNING);
        }

        public void SaveGroup(InternalGroup group)
        {
            group.Save();

            ItemResult.SaveGroupExportResult(
                this._configuration,
                this._userStatistics,
                group?.Id,
                this._userConfiguration.ImportName,
                "Successfully exported contact group: " + group?.Name,
                null,
                ItemResult.RESULT_SUCCESS);
        }

        public void SaveGroupMember(InternalGroupMember groupMember, bool recordSuccessCount = true)
        {
            groupMember.Save();

            // With false the member is still saved, but no result is written for it.
            if (recordSuccessCount)
            {
                ItemResult.SaveGroupMemberExportResult(
                    this._configuration,
                    this._userStatistics,
                    groupMember?.Id,
                    this._userConfiguration.ImportName,
                    "Successfully exported contact group member: " + groupMember?.Id,
                    null,
                    ItemResult.RESULT_SUCCESS);
            }
        }
    }
}
