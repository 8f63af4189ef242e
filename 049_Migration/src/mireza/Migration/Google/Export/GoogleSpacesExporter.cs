/*
 * Exports Google Chat spaces for one user: it lists the user's spaces and keeps those of type
 * SPACE. For each one it reads the messages, builds an InternalSpace with its human members and a
 * capped set of recent messages, and saves it. SetupClass picks the export or import admin
 * service, loads the active cached users once and hands them to the object builder, which turns
 * API objects into internal ones. ProcessSpaces drives ProcessSpace, ProcessMembers and
 * ProcessMessages, which share the importMessageId, messages and internalSpace fields, so each
 * space's fields must be set in that order before the next space overwrites them. Each space gets
 * a result record, 200 on success or 500 on failure, and one failing space does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Common.Services.Google;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Google.Export.Spaces;
using mireza.Migration.Google.HangoutsApi;
using Google.Apis.HangoutsChat.v1.Data;
using NLog;

namespace mireza.Migration.Google.Export
{
    /// <inheritdoc cref="GoogleSpacesExporter" />
    /// <summary>
    /// See https://developers.google.com/hangouts/chat/reference/rest
    /// </summary>
    public class GoogleSpacesExporter : Spaces.IGoogleSpacesExporter
    {
        // the migration configuration
        private Configuration configuration;

        // selected when making this instance
        private string userImportName;

        /// <summary>
        /// Chat API wrapper created for the export user's address; it lists the spaces, members and
        /// messages.
        /// </summary>
        private GoogleHangoutsServiceWrapper spaceWrapper;
        private GoogleSpacesInternalObjectBuilder internalObjectBuilder;

        // monitors and statistics
        private readonly UserStatistics internalUserStatistics;

        /// <summary>
        /// Null when the three-argument constructor is used, as is internalUserStatistics, which is
        /// why calls on the monitor use ?.
        /// </summary>
        private readonly mireza.Migration.Core.Interfaces.IImportMonitor monitor;

        #region Fields

        /// <summary>
        /// The space being built for the current export, with its members and rehydration messages
        /// </summary>
        private InternalSpace internalSpace;
        /// <summary>
        /// Set per space to "{space.Name}_{userImportName}"; it is used as the record id in logs,
        /// results and the monitor, and as the InternalSpace id.
        /// </summary>
        private string importMessageId;
        /// <summary>
        /// Messages of the current space, filled in ProcessSpaces and read by ProcessMessages; a
        /// null value makes ProcessSpaces skip the space.
        /// </summary>
        private IList<Message> messages;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Basic constructor for a get Spaces (Google Hangouts) capable service
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="user"></param>
        /// <param name="isExport"></param>
        public GoogleSpacesExporter(Configuration configuration, UserConfiguration user,
            bool isExport = true)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(user, nameof(user));
            // This constructor leaves monitor and internalUserStatistics unset.
            SetupClass(configuration, user, isExport);
        }

        /// <summary>
        /// Basic constructor for a get Spaces (Google Hangouts) capable service
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="user"></param>
        /// <param name="statistics"></param>
        /// <param name="monitor"></param>
        /// <param name="isExport"></param>
        public GoogleSpacesExporter(Configuration configuration, UserConfiguration user,
            UserStatistics statistics,
            Core.Interfaces.IImportMonitor monitor,
            bool isExport = true)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(user, nameof(user));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(monitor, nameof(monitor));
            // All four arguments are checked before SetupClass builds any service.
            SetupClass(configuration, user, isExport);

            this.monitor = monitor;
            this.internalUserStatistics = statistics;
        }

        private void SetupClass(Configuration configuration, UserConfiguration user,
            // setup exporting vs importing variables
            bool isExport)
        {
            this.configuration = configuration;

            this.userImportName = user.ImportName;
            // The export user's address is built from ExportName and ExportDomain, and the Chat
            // wrapper uses it whether exporting or importing.
            var exportUserId = AsUserEmailHelper.ImportExportAsEmailAddress(user.ExportName,
                this.configuration.ExportDomain, false);

            this.spaceWrapper =
                new GoogleHangoutsServiceWrapper(configuration, exportUserId, isExport, false);

            // Export reads the export domain through the export admin; import reads the GMail
            // domain through the GMail admin.
            var adminService = isExport
                ? GoogleAdminServiceFactory.GetAdminService(configuration, configuration.ExportDomain,
                    configuration.GoogleExportAdminName, true)
                : GoogleAdminServiceFactory.GetAdminService(this.configuration,
                    this.configuration.GMailDomain,
                    this.configuration.GMailAdminName, false);
            // Active users are loaded once here and reused for every member and sender lookup of
            // this instance, so later directory changes are not picked up.
            var cachedUsers = adminService.LoadActiveCachedUsersEmailAndId(null, false);
            internalObjectBuilder = new GoogleSpacesInternalObjectBuilder(configuration,
                this.userImportName, cachedUsers);
        }

        public void TestConnection()
        {
            // this will throw an error on failed authentication
            this.spaceWrapper.GetSpaces();
        }

        #endregion Constructors

        /// <summary>
        /// Processes spaces for the user
        /// </summary>
        /// <param name="statistics"></param>
        public void ProcessSpaces(UserStatistics statistics)
        {
            _log.Debug($"ProcessSpaces");

            // The status goes to the passed-in statistics, while the per-space results below go to
            // internalUserStatistics.
            statistics.UpdateStatus("ProcessSpaces", MigrationState.InProgress);

            try
            {
                // Only entries whose SpaceType is exactly "SPACE" are exported; other space types
                // are skipped.
                foreach (var space in this.spaceWrapper
                    .GetSpaces().Where(s => string.Equals(s.SpaceType, "SPACE")))
                {
                    // Example: space "spaces/AAA" and import name "user1" give "spaces/AAA_user1".
                    this.importMessageId = $"{space.Name}_{userImportName}";

                    try
                    {
                        // chat messages
                        messages = spaceWrapper
                            .GetSpaceMessages(space.Name)
                            .Messages;

                        // if the messages are null, we skip this space, likely an issue with permissions
                        // to access via the Google Admin SDK.  The user may also be an owner of the space.
                        if (messages == null)
                        {
                            _log.Trace(
                                "Messages were returned as null. // {0}", importMessageId);
                            // A skipped space gets no result record and no monitor check.
                            continue;
                        }

                        // ProcessSpace reads the messages field set just above, so it must come
                        // after the fetch.
                        this.ProcessSpace(space);

                        ItemResult.SaveChatMessageExportResult(this.configuration,
                            internalUserStatistics, importMessageId,
                            userImportName, string.Empty, null, 200);

                        // create an export report
                        monitor?.CheckImport(importMessageId, 0, internalUserStatistics,
                            MessageType.GoogleSpace);
                    }
                    catch (Exception exc)
                    {
                        // A failing space is recorded with code 500 and its exception, and the
                        // loop continues with the next space.
                        ItemResult.SaveChatMessageExportResult(this.configuration,
                            internalUserStatistics,
                            importMessageId, userImportName,
                            string.Empty,
                            exc, 500);
                    }
                }

                // Runs once after the loop, even when no space was exported.
                monitor?.ProcessStoredIds(internalUserStatistics, MessageType.GoogleSpace);
            }
            catch (Exception esa)
            {
                _log.Error(esa, "Exception {0}", esa.Message);
                // Only errors outside the per-space try, such as listing the spaces, reach here;
                // they are logged and rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// BuildInternalSpace must run first because ProcessMembers and ProcessMessages both add to
        /// the internalSpace field it sets.
        /// </summary>
        private void ProcessSpace(Space space)
        {
            _log.Debug("ProcessSpaceMessages {0}", importMessageId);

            try
            {
                internalSpace = internalObjectBuilder.BuildInternalSpace(space, this.importMessageId);

                ProcessMembers(space.Name);

                ProcessMessages(space.Name);

                // Save(true) runs only if members and messages were both built; any exception
                // skips it and propagates to ProcessSpaces, which records a 500.
                this.internalSpace.Save(true);
            }
            catch (Exception exc)
            {
                _log.Error(exc, "Exception {0}", exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Each member whose Member.Type is "HUMAN" is converted by the builder and added to
        /// internalSpace.Members; other member types are dropped.
        /// </summary>
        private void ProcessMembers(string spaceName)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _log.Debug("ProcessMembers {0}", importMessageId);

            try
            {
                var members = this.spaceWrapper.GetSpaceMembers(spaceName)
                    .Where(m => string.Equals(m.Member.Type, "HUMAN")) // filter out bot members
                    .ToList();
                foreach (var member in members)
                {
                    this.internalSpace.Members.Add(this.internalObjectBuilder
                        .BuildInternalSpaceMember(member));
                }
            }
            catch (Exception exc)
            {
                _log.Error(exc, "Exception {0}", exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Rehydration messages come from the messages field: the 10 newest top-level messages and,
        /// for each one, up to 10 of the newest replies in its thread.
        /// </summary>
        private void ProcessMessages(string spaceName)
        {
            ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
            _log.Debug("ProcessSpaceRehydrationMessages {0}", this.importMessageId);

            try
            {
                // Top-level means ThreadReply has no value. Sorting is by UTC create time, newest
                // first; a message without a time sorts as null, which falls after all dated ones
                // when descending. Example: 15 top-level messages keep the 10 newest.
                var parentMessage = this.messages
                    .Where(m => !m.ThreadReply.HasValue)
                    .OrderByDescending(m =>
                        m.CreateTimeDateTimeOffset.HasValue
                            ? m.CreateTimeDateTimeOffset.Value.UtcDateTime
                            : default(DateTime?)).Take(10);
                foreach (var pm in parentMessage)
                {
                    // Replies are matched to the parent by thread name, and the whole list is
                    // scanned again for each parent.
                    var replyMessages = this.messages
                        .Where(m => m.Thread.Name == pm.Thread.Name && m.ThreadReply.HasValue)
                        .OrderByDescending(m =>
                            m.CreateTimeDateTimeOffset.HasValue
                                ? m.CreateTimeDateTimeOffset.Value.UtcDateTime
                                : default(DateTime?)).Take(10);

                    // The parent is added before its replies with isThreadReply false, so each
                    // thread appears as parent then replies, newest reply first.
                    this.internalSpace.RehydrationMessages
                        .Add(this.internalObjectBuilder.BuildInternalSpaceMessage(pm, false));
                    foreach (var rm in replyMessages)
                    {
                        this.internalSpace.RehydrationMessages
                            .Add(this.internalObjectBuilder.BuildInternalSpaceMessage(rm, true));
                    }
                }
            }
            catch (Exception exc)
            {
                _log.Error(exc, "Exception {0}", exc.Message);
                throw;
            }
        }

        #region Logging

        /// <summary>
        /// Named after the class and shared by all instances.
        /// </summary>
        private static readonly Logger _log = LogManager.GetLogger(nameof(GoogleSpacesExporter));

        #endregion Logging
    }
}
