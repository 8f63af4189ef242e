/*
 * Moves stored chat spaces and team channels into Google Chat spaces, acting through Google Chat
 * service wrappers that each impersonate one account. ImportGoogleSpaces handles stored
 * InternalSpace items: for each one it creates a space, or reuses one recorded from rehydration
 * cards read at construction, then adds members and posts a rehydration message. Team channels go
 * through three calls in order: InitializeSpaceImport creates import-mode spaces and saves the
 * channel-to-space map, ImportSpaceMessages posts messages with root messages before replies, and
 * FinalizeSpaceImport ends import mode and adds members. Dictionaries on the instance carry state
 * between these calls, and messageServiceWrapper holds the wrapper chosen for the most recent
 * channel. Most failures are logged and saved as item results instead of being thrown.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Google;
using mireza.Migration.Google.HangoutApi;
using mireza.Migration.Google.HangoutsApi;
using mireza.Migration.Google.Import.Spaces;
using Google.Apis.HangoutsChat.v1.Data;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using NLog;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.Google.Models;
using System.Data;


/// <summary>
/// Implements importing of Google Chat Space content
/// </summary>
internal sealed class TeamsSpaceImporter : IGoogleSpacesImporter
{
    private static readonly Logger logger = LogManager.GetLogger("GoogleApi");

    private readonly Configuration configuration;
    private readonly IGoogleHangoutsServiceWrapper googleChatSpaceService;
    private readonly IGoogleHangoutsServiceWrapper googleChatChannelOwnerService;
    private readonly IInternalObjectLoader internalObjectLoader;
    private readonly IImportSpaceMessageBuilder importSpaceMessageBuilder;
    private readonly IUserStatistics userStatistics;
    private readonly string importEmailAddress;
    private readonly string exportEmailAddress;
    private readonly IDbAccess dbAccess;
    /// <summary>
    /// Maps a source space key to a pair of (last rehydration message id, Google space name).
    /// LoadExistingSpacesTeamIdMappings fills it, and ImportGoogleSpaces reads it to decide whether
    /// a space already exists.
    /// </summary>
    private readonly Dictionary<string, Tuple<string, string>> spacesRehydrationMessages = new Dictionary<string, Tuple<string, string>>();
    private readonly DriveFileImporter driveFileImporter;
    private readonly UserConfiguration config;
    /// <summary>
    /// Directory users of the Google domain, loaded once in the first constructor and passed to the
    /// membership builders. The second constructor never assigns it.
    /// </summary>
    private Dictionary<string, string> adminDirectoryUsers;
    /// <summary>
    /// Service wrappers keyed by account email: one per team member, plus one for the import
    /// service account. Message posting and space lookups pick a wrapper from here.
    /// </summary>
    private Dictionary<string, IGoogleHangoutsServiceWrapper> imporSpaceOwnersHangoutServiceWrappers = new Dictionary<string, IGoogleHangoutsServiceWrapper>();
    /// <summary>
    /// Wrapper of the owner of the channel handled last, set per channel in InitializeSpaceImport
    /// and FinalizeSpaceImport. ImportSpaceMessages, CreateMessageReactions, CreateOrUpdateSpace
    /// and ImportTeamChannelMembership all act through whichever wrapper was chosen most recently.
    /// </summary>
    private IGoogleHangoutsServiceWrapper messageServiceWrapper;
    /// <summary>
    /// Messages already present in the target space, used to skip re-posting. Each
    /// ImportSpaceMessages call reloads it, but replaces the list only when the first page returns
    /// messages.
    /// </summary>
    private List<Google.Apis.HangoutsChat.v1.Data.Message> existingMessages = new List<Message>();
    /// <summary>
    /// Team channel id to Google space name. CreateOrUpdateSpace adds entries,
    /// SaveTeamsChannelToGoogleSpaceMappings persists them, and
    /// BuildTeamsToGoogleSpaceMessageIdMappings reloads them in a later run.
    /// </summary>
    private Dictionary<string, string> teamsChannelToGoogleSpace = new Dictionary<string, string>();
    /// <summary>
    /// Team message id to the Google thread name its post created or matched. Replies look up their
    /// parent here, so root messages must be imported first.
    /// </summary>
    private Dictionary<string, string> teamsAndGoogleSpaceMessageIdMappings = new Dictionary<string, string>();
    /// <summary>
    /// Channel id to channel display name for every channel seen in InitializeSpaceImport, not only
    /// private ones. ImportInlineImages uses the display name as the folder name for images.
    /// </summary>
    private Dictionary<string, string> teamsPrivateChatMappings = new Dictionary<string, string>();

    public TeamsSpaceImporter(Configuration config, UserConfiguration user, IUserStatistics userStatistics, DriveFileImporter driveFileImporter)
    {
        ThrowIf.Argument.IsNull(config, nameof(config));
        ThrowIf.Argument.IsNull(user, nameof(user));
        ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

        this.configuration = config;
        this.userStatistics = userStatistics;
        this.config = user;
        this.importEmailAddress = user.ImportName;

        // The import user must appear in the configuration's user list, matched
        // case-insensitively. Its ExportName becomes the export address used to drop that user
        // from space members.
        var importUserConfiguration = this.configuration.UserConfigurations.FirstOrDefault(x => string.Equals(x.ImportName, this.importEmailAddress, StringComparison.InvariantCultureIgnoreCase));
        if (importUserConfiguration == null)
        {
            // The constructor fails here, before any service or database access object is created.
            throw new NullReferenceException("No user configuration found for the import user.");
        }

        // Result store for InternalSpace items. ImportGoogleSpaces writes per-space outcomes only
        // when this is non-null.
        this.dbAccess = DbAccessFactory.Create(config, typeof(InternalSpace), this.importEmailAddress);

        this.exportEmailAddress = AsUserEmailHelper.ImportExportAsEmailAddress(importUserConfiguration.ExportName, this.configuration.ExportDomain, false);
        string importAdminEmail = AsUserEmailHelper.ImportExportAsEmailAddress(this.importEmailAddress, this.configuration.ImportDomain, false);


        // initialize spaces API Service
        this.googleChatSpaceService = new GoogleHangoutsServiceWrapper(configuration, configuration.ImportGoogleServiceAccountEmail, false);

        // Acts as the import admin address, whereas googleChatSpaceService acts as the import
        // service account. Spaces are created and members added with this wrapper; rehydration
        // messages are posted with the other one.
        this.googleChatChannelOwnerService = new GoogleHangoutsServiceWrapper(configuration, importAdminEmail, false);

        // Init Admin and Space API services
        var googleAdminService = GoogleAdminServiceFactory.GetAdminService(configuration, configuration.GMailDomain, configuration.GMailAdminName, false);
        // Loaded once per instance, so users added to the directory later are not seen by this
        // importer.
        this.adminDirectoryUsers = googleAdminService.LoadActiveCachedUsersEmailAndId();

        this.internalObjectLoader = new InternalObjectLoader();
        this.importSpaceMessageBuilder = new ImportSpaceMessageBuilder();

        // The drive importer is kept only in initialize-import mode. Otherwise the field stays
        // null even when one is passed in, and inline image uploads inside ImportInlineImages end
        // in their catch.
        if (this.configuration.GoogleSpacesInitializeImportModeMigration)
        {
            this.driveFileImporter = driveFileImporter ?? throw new ArgumentNullException(nameof(driveFileImporter));
        }

        // Without this flag spacesRehydrationMessages stays empty, so ImportGoogleSpaces creates a
        // new space for every item.
        if (this.configuration.RehydrateTeamsPrivateChats)
        {
            this.LoadExistingSpacesTeamIdMappings();
        }
    }

    /// <summary>
    /// Takes every collaborator ready-made instead of building it from configuration. It sets no
    /// UserConfiguration, export address, directory-user cache or drive importer, so those fields
    /// stay null, and no rehydration mappings are loaded.
    /// </summary>
    public TeamsSpaceImporter(Configuration config, IGoogleHangoutsServiceWrapper spaceService
        , IGoogleHangoutsServiceWrapper serviceWrapper, GoogleAdminService googleAdminService
        , IInternalObjectLoader internalObjectLoader
        , IImportSpaceMessageBuilder importSpaceMessageBuilder
        , IUserStatistics userStats, IDbAccess dataAccess, string importEmail)
    {
        ThrowIf.Argument.IsNull(config, nameof(config));
        ThrowIf.Argument.IsNull(spaceService, nameof(spaceService));
        ThrowIf.Argument.IsNull(serviceWrapper, nameof(serviceWrapper));
        ThrowIf.Argument.IsNull(googleAdminService, nameof(googleAdminService));
        ThrowIf.Argument.IsNull(internalObjectLoader, nameof(internalObjectLoader));
        ThrowIf.Argument.IsNull(importSpaceMessageBuilder, nameof(importSpaceMessageBuilder));
        ThrowIf.Argument.IsNull(userStats, nameof(userStats));
        ThrowIf.Argument.IsNull(dataAccess, nameof(dataAccess));
        ThrowIf.Argument.IsNull(importEmail, nameof(importEmail));

        this.configuration = config;
        this.googleChatSpaceService = spaceService;
        this.googleChatChannelOwnerService = serviceWrapper;
        this.internalObjectLoader = internalObjectLoader;
        this.importSpaceMessageBuilder = importSpaceMessageBuilder;
        this.userStatistics = userStats;
        this.dbAccess = dataAccess;
        this.importEmailAddress = importEmail;
    }

    /// <summary>
    /// Handles each unique name on its own. A failure in one space is recorded for that name and
    /// the loop goes on; the outer catch only logs faults outside the per-space block.
    /// </summary>
    public void ImportGoogleSpaces(List<string> spaceUserUniqueNames)
    {
        try
        {
            foreach (var uniqueName in spaceUserUniqueNames)
            {
                // Declared outside the inner try so the catch can still report how many
                // rehydration messages the failed space had.
                int countOfExistingMessages = 0;
                string spaceName = String.Empty;

                try
                {
                    var space = this.internalObjectLoader.Load<InternalSpace>(uniqueName, this.configuration, this.importEmailAddress);
                    if (space == null)
                    {
                        // Names whose space cannot be loaded are skipped without writing any
                        // result.
                        continue;
                    }

                    countOfExistingMessages = space.RehydrationMessages == null ? 0 : space.RehydrationMessages.Count;

                    // remove current user from being a member of the space
                    var currentUserMember = space.Members.FirstOrDefault(x => string.Equals(x.Email, this.exportEmailAddress, StringComparison.InvariantCultureIgnoreCase));
                    if (currentUserMember != null)
                    {
                        space.Members.Remove(currentUserMember);
                    }

                    // Existing spaces are keyed by this MD5 hash. A stored space is treated as
                    // already created only when spacesRehydrationMessages holds the same hash as a
                    // key.
                    string spaceMessageUniqueId = StringUtil.MD5(space.Id);
                    bool importRehydrationMessage = true;
                    // Newest rehydration message by creation time. It is null when the list is
                    // null or empty, which forces a new rehydration message to be posted.
                    var rehydrationSpaceExistingMessages = space.RehydrationMessages?.OrderByDescending(x => x.CreatedDateTime).FirstOrDefault();
                    bool createSpace = !this.spacesRehydrationMessages.ContainsKey(spaceMessageUniqueId);

                    spaceName = string.Empty;

                    if (!createSpace)
                    {
                        string lastMessageId = this.spacesRehydrationMessages[spaceMessageUniqueId].Item1;
                        // Example: the stored last id is MD5("m7") and the newest local message
                        // has id "m7". The hashes match, so nothing is posted and the outcome
                        // becomes FILED_ALREADY_EXISTS. If the newest message were "m8", the
                        // message is posted and the outcome becomes
                        // CreatedSpaceAndUpdatedRehydrationTemplate.
                        if (!string.IsNullOrEmpty(lastMessageId) && rehydrationSpaceExistingMessages != null && string.Equals(StringUtil.MD5(rehydrationSpaceExistingMessages.Id), lastMessageId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            importRehydrationMessage = false;
                        }

                        spaceName = this.spacesRehydrationMessages[spaceMessageUniqueId].Item2;
                    }
                    else
                    {
                        // Create space
                        var googleSpace = this.importSpaceMessageBuilder.BuildSpace(space);
                        // A new space's name comes from the create response. Reused spaces take
                        // the name stored with the rehydration mapping.
                        spaceName = this.googleChatChannelOwnerService.CreateSpace(googleSpace).Name;
                    }

                    // Both paths can produce an empty name: a blank stored name, or a created
                    // space with no name. Either case is recorded as a failed space create.
                    if (String.IsNullOrEmpty(spaceName))
                    {
                        logger.Error(SpaceOutcomes.FailedSpaceCreate, space.Id);
                        if (this.dbAccess != null)
                        {
                            ItemResultsHelper.ProcessResults(this.configuration, this.dbAccess, this.userStatistics, new[] { new BatchResult(uniqueName, (int)System.Net.HttpStatusCode.InternalServerError, ItemResult.STATUS_FAILED, String.Format(StatusInformation.FailedSpaceToCreateTeamTemplate, uniqueName, countOfExistingMessages)) }, MessageType.ChatMessage, this.importEmailAddress);
                        }

                        continue;
                    }

                    // Add members to space
                    var googleSpaceMembers = this.importSpaceMessageBuilder.BuildSpaceMemberships(this.configuration, space.Members, this.adminDirectoryUsers, true);

                    // Memberships are sent on every run, including for spaces that already
                    // existed.
                    this.googleChatChannelOwnerService.AddSpaceMemberships(spaceName, googleSpaceMembers);

                    if (importRehydrationMessage)
                    {

                        // Add rehydration message
                        var message = this.importSpaceMessageBuilder.BuildMessage(this.configuration, space.RehydrationMessages, space.Id);
                        this.googleChatSpaceService.CreateSpaceMessage(message, spaceName);
                    }
                    if (this.dbAccess != null)
                    {
                        // Outcome by case: new space gives STATUS_SUCCESS, an existing space with
                        // a newer message gives the updated-rehydration status, and an existing
                        // space with nothing new gives FILED_ALREADY_EXISTS.
                        string spaceCreationOutcome = ItemResult.STATUS_SUCCESS;
                        if (!createSpace && importRehydrationMessage)
                        {
                            spaceCreationOutcome = StatusInformation.CreatedSpaceAndUpdatedRehydrationTemplate;
                        }

                        if (!createSpace && !importRehydrationMessage)
                        {
                            spaceCreationOutcome = StatusInformation.FILED_ALREADY_EXISTS;
                        }

                        ItemResultsHelper.ProcessResults(this.configuration, this.dbAccess, this.userStatistics, new[] { new BatchResult(uniqueName, (int)System.Net.HttpStatusCode.OK, spaceCreationOutcome, String.Format("{0}: space for '{1}' ({2}) provisioned with {3} rehydration messages.", spaceCreationOutcome, uniqueName, spaceName, countOfExistingMessages)) }, MessageType.ChatMessage, this.importEmailAddress);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Group ({0} - failed to import into Google Spaces, with exception '{1}'.", new object[] { uniqueName });
                    if (this.dbAccess != null)
                    {
                        ItemResultsHelper.ProcessResults(this.configuration, this.dbAccess, this.userStatistics, new[] { new BatchResult(uniqueName, (int)System.Net.HttpStatusCode.InternalServerError, ItemResult.STATUS_FAILED, String.Format(StatusInformation.FailedSpaceToCreateTeamTemplate, uniqueName, countOfExistingMessages)) }, MessageType.ChatMessage, this.importEmailAddress);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to import google spaces");
        }
    }

    /// <summary>
    /// First step for a team: builds per-member wrappers, creates or finds one space per channel,
    /// and saves the channel-to-space map unless running in finalize mode.
    /// </summary>
    public void InitializeSpaceImport(InternalO365Group team)
    {
        ThrowIf.Argument.IsNull(team, nameof(team));

        try
        {
            // get all service accounts for group members

            this.GetImpersonationWrappers(team.Members);


            // Saved mappings are reloaded only when none are held yet. In finalize mode they are
            // not read here; FinalizeSpaceImport reads them instead.
            if (this.teamsChannelToGoogleSpace.Count == 0 && !configuration.GoogleSpacesFinalizeImportModeMigration)
            {
                this.BuildTeamsToGoogleSpaceMessageIdMappings();
            }

            this.userStatistics.UpdateStatus("Team rooms", MigrationState.InProgress);

            // create space for teams channel
            foreach (Channel channel in team.Team.Channels)
            {
                // Stores the display name for ImportInlineImages. A channel id seen again keeps
                // its first name.
                if (!this.teamsPrivateChatMappings.ContainsKey(channel.Id))
                {
                    this.teamsPrivateChatMappings.Add(channel.Id, channel.DisplayName);
                }

                bool isPrivateChannel = string.Equals(channel.MembershipType, "private", StringComparison.OrdinalIgnoreCase);

                // The acting account is the first member holding the "owner" role for a private
                // channel, or the team's first owner otherwise. Private channels use the member's
                // Email and other channels use MemberId, and either value must match a wrapper
                // key.
                string messageServicesAccountKey = isPrivateChannel
                    ? channel.ChannelMembers.FirstOrDefault(x => x.Roles.Contains("owner"))?.Email
                    : team.Members.FirstOrDefault(x => string.Equals(x.MemberType, InternalSystemGroupMember.FIELD_SYSTEM_GROUPMEMBER_MEMBERTYPE_OWNER, StringComparison.OrdinalIgnoreCase))?.MemberId;

                if (messageServicesAccountKey == null)
                {
                    logger.Trace(LogMessage.NoImpersonationServiceWrapperFoundSkippingProcessing, channel.DisplayName);
                    continue;
                }

                // FirstOrDefault on a dictionary yields a default pair when no key matches. The
                // wrapper is then null, and CreateOrUpdateSpace fails inside its own catch.
                this.messageServiceWrapper = this.imporSpaceOwnersHangoutServiceWrappers.FirstOrDefault(x => string.Equals(x.Key, messageServicesAccountKey, StringComparison.OrdinalIgnoreCase)).Value;
                // A channel whose space cannot be created or found is logged and skipped; the
                // other channels still run.
                if (this.CreateOrUpdateSpace(channel) == null)
                {
                    // couldn't create space. skip it then.
                    logger.Trace(LogMessage.FailedToCreateSpaceSkipping, channel.DisplayName);
                    continue;
                }
            }
            // Saved after all channels are handled, so a run that throws partway through the loop
            // persists none of the new mappings.
            if (!configuration.GoogleSpacesFinalizeImportModeMigration)
            {
                // save mapping before we start creating space metadata
                this.SaveTeamsChannelToGoogleSpaceMappings();
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to initialize space import for team {team name}", new object[] { team.Team.DisplayName });
        }
    }

    /// <summary>
    /// Last step for a team. It acts only when finalize mode is on: for each mapped channel it ends
    /// import mode and then adds the channel's members.
    /// </summary>
    public void FinalizeSpaceImport(InternalO365Group team)
    {
        ThrowIf.Argument.IsNull(team, nameof(team));

        try
        {
            // get teams to google chat space map
            if (this.teamsChannelToGoogleSpace.Count == 0 && !configuration.GoogleSpacesInitializeImportModeMigration)
            {
                this.BuildTeamsToGoogleSpaceMessageIdMappings();
            }

            // Wrappers are built only if this instance has none yet, so running after
            // InitializeSpaceImport reuses them.
            if (this.imporSpaceOwnersHangoutServiceWrappers.Count == 0)
            {
                this.GetImpersonationWrappers(team.Members);
            }

            this.userStatistics.UpdateStatus("Team Membership", MigrationState.InProgress);
            foreach (var channel in team.Team.Channels)
            {
                if (this.configuration.GoogleSpacesFinalizeImportModeMigration)
                {
                    bool isPrivateChannel = string.Equals(channel.MembershipType, "private", StringComparison.OrdinalIgnoreCase);

                    string spaceOwnerServicesAccountKey = isPrivateChannel
                        ? channel.ChannelMembers.FirstOrDefault(x => x.Roles.Contains("owner"))?.Email
                        : team.Members.FirstOrDefault(x => x.MemberType == InternalSystemGroupMember.FIELD_SYSTEM_GROUPMEMBER_MEMBERTYPE_OWNER)?.MemberId;

                    this.messageServiceWrapper = this.imporSpaceOwnersHangoutServiceWrappers.FirstOrDefault(x => string.Equals(x.Key, spaceOwnerServicesAccountKey, StringComparison.OrdinalIgnoreCase)).Value;

                    // The channel's space name from the map. It is null for a channel with no
                    // mapping, and the finalize call below then fails.
                    var spaceName = this.teamsChannelToGoogleSpace.FirstOrDefault(x => string.Equals(x.Key, channel.Id, StringComparison.OrdinalIgnoreCase)).Value;

                    // finalize the space created in import mode
                    if (this.FinalizeSpace(channel.Id, spaceName) == null)
                    {
                        // space couldn't be finalized. can't add members. skip this channel.
                        logger.Trace(LogMessage.SpaceDoesntExistSkipping, spaceName);
                        ItemResult.SaveOtherImportResult(this.configuration, this.userStatistics, channel.Id, this.importEmailAddress, spaceName, null, (int)System.Net.HttpStatusCode.InternalServerError);

                        continue;
                    }

                    // Members of a private channel are rebuilt from the channel's own list. Anyone
                    // with the "owner" role gets the owner member type and everyone else an empty
                    // type, all under the team's group id.
                    var members = new List<InternalSystemGroupMember>();
                    // if its a private team channel assigning only channel members and not all team members
                    if (isPrivateChannel)
                    {
                        foreach (var channelMember in channel.ChannelMembers)
                        {
                            string memeberType = channelMember.Roles.Any(x => x.Equals("owner")) ? InternalSystemGroupMember.FIELD_SYSTEM_GROUPMEMBER_MEMBERTYPE_OWNER : string.Empty;
                            members.Add(new InternalSystemGroupMember() { MemberId = channelMember.Email, GroupId = team.Id, MemberType = memeberType });
                        }
                    }
                    else
                    {
                        // Other channels receive every team member, so any space made for a
                        // standard channel gets the whole team.
                        members = team.Members;
                    }

                    this.ImportTeamChannelMembership(spaceName, members);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to finalize space import for team {team name}", new object[] { team.Team.DisplayName });
        }
    }

    /// <summary>
    /// Posts stored team messages into the space mapped to a channel. The spaceName argument is
    /// used as a channel id key into teamsChannelToGoogleSpace. The channel must be mapped and
    /// messageServiceWrapper set, either by InitializeSpaceImport or by FinalizeSpaceImport.
    /// </summary>
    public void ImportSpaceMessages(string spaceName, bool importRootMessage, List<string> orderedMessageIdsToImport)
    {
        ThrowIf.Argument.IsEmpty(spaceName, nameof(spaceName));
        ThrowIf.Argument.IsNull(orderedMessageIdsToImport, nameof(orderedMessageIdsToImport));

        this.userStatistics.UpdateStatus("Import Team messages", MigrationState.InProgress);

        InternalChatMessage messageToImport;
        // This lookup is outside the try, so a channel id with no mapping throws
        // KeyNotFoundException to the caller.
        string googleSpaceId = this.teamsChannelToGoogleSpace[spaceName];

        try
        {
            // One loader instance is reused for every id; each Load overwrites its fields.
            messageToImport = new InternalChatMessage(this.configuration, this.importEmailAddress);
            DbAccessFactory.Create(this.configuration, typeof(InternalChatMessage), this.importEmailAddress);
            List<InternalChatMessage> rootMessageListToBeExported = new List<InternalChatMessage>();
            List<InternalChatMessage> replyMessageListToBeExported = new List<InternalChatMessage>();
            // load all teams message from the configuration and order it as root and reply.

            foreach (var messageId in orderedMessageIdsToImport)
            {
                if (messageToImport.Load(messageId))
                {
                    // A fresh copy is taken because messageToImport is reused. Without it, every
                    // list entry would point to the same object holding the last message loaded.
                    var message = new InternalChatMessage();
                    message.Id = messageToImport.Id;
                    message.Body = messageToImport.Body;
                    message.Subject = messageToImport.Subject;
                    message.FromUserEmail = messageToImport.FromUserEmail;
                    message.CreatedDateTime = messageToImport.CreatedDateTime;
                    message.ReplyToId = messageToImport.ReplyToId;
                    message.Reactions = messageToImport.Reactions;
                    message.Attachments = messageToImport.Attachments;

                    // Messages whose ReplyToId is "root" start threads; everything else is a
                    // reply. Ids that fail to load are dropped silently.
                    if (String.Equals(message.ReplyToId, "root", StringComparison.OrdinalIgnoreCase))
                    {
                        rootMessageListToBeExported.Add(message);
                    }
                    else
                    {
                        replyMessageListToBeExported.Add(message);
                    }
                }
            }
            // Reads every page of existing messages through the current owner wrapper.
            // ImportSpaceMessage matches on their ClientAssignedMessageId to skip messages posted
            // in an earlier run.
            var initialMessages = this.messageServiceWrapper.GetSpaceMessages(googleSpaceId, 25, "1024", string.Empty);
            if (initialMessages.Messages != null)
            {
                this.existingMessages = initialMessages.Messages.ToList();
            }

            // the later pages too, so every message already in the space is known
            while (!string.IsNullOrEmpty(initialMessages.NextPageToken))
            {
                initialMessages = this.messageServiceWrapper.GetSpaceMessages(googleSpaceId, 25, "1024", initialMessages.NextPageToken);
                this.existingMessages.AddRange(initialMessages.Messages ?? new List<Message>());
            }
            string propertyName = String.Empty;

            // Roots go first so their thread names are in teamsAndGoogleSpaceMessageIdMappings
            // before any reply looks them up.
            foreach (var message in rootMessageListToBeExported)
            {
                propertyName = this.importSpaceMessageBuilder.BuildTeamToSpaceMessageIdentifier(message.Id);
                this.ImportSpaceMessage(message, googleSpaceId, propertyName, spaceName, importRootMessage);
            }

            foreach (var message in replyMessageListToBeExported)
            {
                propertyName = this.importSpaceMessageBuilder.BuildTeamToSpaceMessageIdentifier(message.Id);
                // A reply whose parent has no mapping gets a null parentId. It is then posted as a
                // new top-level message, and its own id is mapped to the new thread.
                string parentId = this.teamsAndGoogleSpaceMessageIdMappings.FirstOrDefault(x => string.Equals(x.Key, message.ReplyToId, StringComparison.OrdinalIgnoreCase)).Value;

                this.ImportSpaceMessage(message, googleSpaceId, propertyName, spaceName, importRootMessage, parentId);
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to import spae messages for google chat space {0}", googleSpaceId);
        }

    }

    /// <summary>
    /// Ends import mode for one space and saves a channel-level result: 200 with the finalized name
    /// on success, or 500 and null on any failure.
    /// </summary>
    private string FinalizeSpace(string channelId, string spaceName)
    {
        try
        {
            logger.Trace(LogMessage.LoadingSpaceMetadataTemplate, spaceName);

            // Runs the wrapper call synchronously through the shared task helper. A null result is
            // turned into an exception so success and failure each follow a single path.
            string finalizedSpaceName = mireza.Migration.Core.TaskHelper.ExecuteSyncTask(() => this.messageServiceWrapper.FinalizeImportModeSpace(spaceName, 5));
            if (finalizedSpaceName == null)
            {
                throw new HttpRequestException("Space could not be finalized.");
            }

            ItemResult.SaveOtherImportResult(this.configuration, this.userStatistics, channelId, this.importEmailAddress, spaceName, null, (int)System.Net.HttpStatusCode.OK);
            return finalizedSpaceName;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to finalize import of space {0}", new object[] { spaceName });
            ItemResult.SaveOtherImportResult(this.configuration, this.userStatistics, channelId, this.importEmailAddress, spaceName, null, (int)System.Net.HttpStatusCode.InternalServerError);
            return null;
        }
    }

    /// <summary>
    /// Posts one team message as its sender. It skips messages already in the space, attaches
    /// migrated documents and uploaded inline images, records the new thread for root messages, and
    /// then adds reactions. Every exit saves a chat message result.
    /// </summary>
    private void ImportSpaceMessage(InternalChatMessage message, string googleSpaceId, string messageIdentifier, string channelId, bool importRootMessage, string parentThreadName = null)
    {
        try
        {
            logger.Trace("Importing message {0} into space.", messageIdentifier);

            string fromUserEmail = message.FromUserEmail;
            // The sender address is rewritten by the domain replacer before being matched against
            // wrapper keys.
            DomainReplacer.ReplaceDomainAddreses(ref fromUserEmail, DomainReplacementType.ImportIncludesExport, this.configuration);

            // post the message as its sender, or as the service account when the sender has no service
            var serviceWrapper = this.imporSpaceOwnersHangoutServiceWrappers.FirstOrDefault(x => string.Equals(x.Key, fromUserEmail, StringComparison.OrdinalIgnoreCase)).Value;
            // When the sender has no wrapper, the service account's wrapper posts the message. If
            // neither exists, the call below throws and the message is recorded as failed.
            if (serviceWrapper == null)
            {
                serviceWrapper = this.imporSpaceOwnersHangoutServiceWrappers.FirstOrDefault(x => string.Equals(x.Key, this.configuration.ImportGoogleServiceAccountEmail, StringComparison.OrdinalIgnoreCase)).Value;
            }

            var existingMessage = this.existingMessages.FirstOrDefault(x => string.Equals(x.ClientAssignedMessageId, messageIdentifier, StringComparison.OrdinalIgnoreCase));
            if (existingMessage != null)
            {
                logger.Trace("Message {0} already exists in space, skipping.", messageIdentifier);
                // Only root messages are mapped here, since replies never start threads. The
                // existing thread name keeps later replies in the right place on a re-run.
                if (parentThreadName == null)
                {
                    // remember the existing thread so replies are still posted into it
                    this.teamsAndGoogleSpaceMessageIdMappings.Add(message.Id, existingMessage.Thread.Name);
                }

                // A duplicate counts as Created with the already-exists status; no reactions are
                // added again.
                ItemResult.SaveChatMessageImportResult(this.configuration, this.userStatistics, messageIdentifier, this.importEmailAddress, StatusInformation.FILED_ALREADY_EXISTS, null, (int)System.Net.HttpStatusCode.Created);
                return;
            }

            var attachedDocuments = new List<InternalDocumentRecord>();
            if (message.Attachments.Count > 0)
            {
                // Migrated attachment documents are looked up only when importRootMessage is
                // false. When it is true, attachments are left out of the message.
                if (!importRootMessage)
                {
                    attachedDocuments = this.GetMigratedAttachmentDocuments(message.Attachments);
                }
                else
                {
                    logger.Trace("Skipping attachments of message in channel {0}.", channelId);
                }
            }

            if (this.config.ProcessDocuments)
            {
                // A null return leaves the body unchanged. This happens when the channel has no
                // display-name entry in teamsPrivateChatMappings.
                string body = this.ImportInlineImages(message, channelId, messageIdentifier);
                if (body != null)
                {
                    message.Body = body;
                }
            }

            var spaceMessage = this.importSpaceMessageBuilder.BuildSpaceMessageFromTeamsMessage(message, attachedDocuments, parentThreadName);
            bool isReply = parentThreadName != null;
            // The identifier is sent with the message, and later runs match it against
            // ClientAssignedMessageId to detect duplicates.
            var createdMessage = serviceWrapper.CreateSpaceMessageWithMetadata(spaceMessage, googleSpaceId, messageIdentifier, isReply);
            if (createdMessage != null)
            {
                ItemResult.SaveChatMessageImportResult(this.configuration, this.userStatistics, messageIdentifier, this.importEmailAddress, ItemResult.STATUS_SUCCESS, null, (int)System.Net.HttpStatusCode.OK);
            }
            else
            {
                logger.Trace("Failed to import message {0} into space {1}.", messageIdentifier, googleSpaceId);
                ItemResult.SaveChatMessageImportResult(this.configuration, this.userStatistics, messageIdentifier, this.importEmailAddress, ItemResult.STATUS_FAILED, null, (int)System.Net.HttpStatusCode.InternalServerError);
                return;
            }

            // Only new root messages register their thread; replies already belong to the thread
            // passed in.
            if (!isReply)
            {
                // remember the thread so replies can be posted into it
                this.teamsAndGoogleSpaceMessageIdMappings.Add(message.Id, createdMessage.Thread.Name);
            }

            // Reactions are added through messageServiceWrapper, the channel owner's wrapper, not
            // the sender's.
            this.CreateMessageReactions(message, createdMessage.Name);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to import message into google chat space {0}", new object[] { googleSpaceId });
            ItemResult.SaveChatMessageImportResult(this.configuration, this.userStatistics, messageIdentifier, this.importEmailAddress, ItemResult.STATUS_FAILED, ex, (int)System.Net.HttpStatusCode.InternalServerError);
        }
    }

    /// <summary>
    /// Turns embedded base64 images in the message HTML into uploaded documents and replaces each
    /// img with a link. It returns the new HTML, the original body when there are no images, or
    /// null when the channel's display name is unknown.
    /// </summary>
    private string ImportInlineImages(InternalChatMessage message, string channelId, string messageIdentifier)
    {
        logger.Trace("Processing inline images of message.");

        string channelName = this.teamsPrivateChatMappings.FirstOrDefault(x => string.Equals(x.Key, channelId, StringComparison.OrdinalIgnoreCase)).Value;
        if (channelName == null)
        {
            logger.Trace("No channel found for channel id {0}, skipping inline images.", channelId);
            return null;
        }

        var htmlDocument = new HtmlDocument();
        htmlDocument.LoadHtml(message.Body);
        // Found nodes are copied with ToList before the loop, because replacing nodes while
        // walking the live descendants would change the tree being enumerated.
        var imageNodes = htmlDocument.DocumentNode.Descendants("img");
        if (imageNodes.Count() == 0)
        {
            logger.Trace("No inline images found in message {0}.", messageIdentifier);
            return message.Body;
        }

        foreach (var imageNode in imageNodes.ToList())
        {
            // Only images with both a src and an itemid are handled. The itemid becomes the
            // document id, and any image missing either is left as is.
            if (!imageNode.Attributes.Contains("src"))
            {
                logger.Trace("Inline image without source in message {0}, skipping.", messageIdentifier);
                continue;
            }

            string source = imageNode.Attributes["src"].Value;
            if (!imageNode.Attributes.Contains("itemid"))
            {
                logger.Trace("Inline image without id in message {0}, skipping.", messageIdentifier);
                continue;
            }

            string imageId = imageNode.Attributes["itemid"].Value;
            if (!source.Contains("data:"))
            {
                logger.Trace("Inline image {0} in message {1} has no embedded data, skipping.", imageId, messageIdentifier);
                continue;
            }

            // Follows the data URI layout "data:<mime>;base64,<data>". Example:
            // "data:image/png;base64,AAAA" splits into "data:image/png" and "base64,AAAA". A
            // source without ';' has no second part, and the exception it raises ends up in
            // ImportSpaceMessage's catch, which marks the message failed.
            string[] sourceParts = source.Split(';');
            if (sourceParts[0].Length < 6)
            {
                logger.Trace("Inline image {0} in message {1} has no mime type, skipping.", imageId, messageIdentifier);
                continue;
            }

            // Removes the five characters of "data:", so the first part must have at least six
            // characters to leave a non-empty type, such as "image/png".
            string mimeType = sourceParts[0].Substring(5);
            if (sourceParts[1].Length < 8)
            {
                logger.Trace("Inline image {0} in message {1} has no content, skipping.", imageId, messageIdentifier);
                continue;
            }

            // Removes the seven characters of "base64,", so the second part needs at least eight
            // characters to hold any data.
            byte[] imageBytes = Convert.FromBase64String(sourceParts[1].Substring(7));
            // The image must be saved as a document before the upload below, because the importer
            // looks it up by the same imageId.
            this.SaveInlineImageDocument(imageId, channelName, message.Id, imageBytes, mimeType);

            try
            {
                var uploadedDocuments = this.driveFileImporter.ImportUserDocuments(this.userStatistics, imageId, new List<AclItem>(), true, false);
                if (uploadedDocuments != null)
                {
                    // The img is replaced by a link to the first uploaded document. An upload
                    // failure leaves the original img in place and only logs.
                    var linkNode = HtmlNode.CreateNode("<a href=\"" + uploadedDocuments[0].DocumentUri + "\">Image</a>");
                    imageNode.ParentNode.ReplaceChild(linkNode, imageNode);
                }
                else
                {
                    logger.Error("Failed to upload inline image {0}.", imageId);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to upload inline image of message {0}", new object[] { messageIdentifier });
            }
        }

        return htmlDocument.DocumentNode.OuterHtml;
    }

    /// <summary>
    /// Stores raw image bytes as a document record that the drive importer can upload. It saves a
    /// success or failure export result under the image id.
    /// </summary>
    private void SaveInlineImageDocument(string documentId, string channelName, string messageId, byte[] fileBytes, string mimeType)
    {
        try
        {
            string extension = StringUtil.GetExtensionFromMimeType(mimeType);
            var document = new InternalDocument(this.configuration, this.importEmailAddress, null);
            document.Id = documentId;
            document.Title = documentId;
            // Images are grouped in a per-channel folder, for example "Chat Images/General" for a
            // channel named General.
            document.FolderNames = new List<string>() { "Chat Images/" + channelName };
            document.OriginalLocation = documentId;
            document.OriginalUriLocation = messageId;
            document.IsFolder = false;
            document.Created = DateTimeUtility.EpochTime;
            document.LastModified = DateTimeUtility.EpochTime;
            document.MimeType = mimeType;
            document.Extension = extension;
            // File name is the id plus the extension derived from the mime type. For "image/png"
            // that is the id followed by the png extension the helper returns.
            document.FileName = documentId + extension;
            document.AclList = new List<AclItem>();
            document.StreamType = DocumentLocationType.ByteArray;
            document.ForceRemigration = true;
            // Hash comes from a new GUID, so every save gets a different hash, whatever the bytes.
            document.Hash = StringUtil.SHA1(Guid.NewGuid().ToString());
            document.FileBytes = fileBytes;
            document.FailedItemRetry = null;
            document.Save(true);

            ItemResult.SaveDocumentExportResult(this.configuration, this.userStatistics, documentId, this.importEmailAddress, ItemResult.STATUS_SUCCESS, null, (int)System.Net.HttpStatusCode.OK, null);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to save inline image {0} of message {1}", new object[] { documentId, messageId });
            ItemResult.SaveDocumentExportResult(this.configuration, this.userStatistics, documentId, this.importEmailAddress, ItemResult.STATUS_FAILED, null, (int)System.Net.HttpStatusCode.InternalServerError, null);
        }
    }

    /// <summary>
    /// Finds the already-migrated document for each attachment. Attachments still missing after one
    /// retry are left out, and any exception makes the whole method return null.
    /// </summary>
    private List<InternalDocumentRecord> GetMigratedAttachmentDocuments(List<ChatAttachment> attachments)
    {
        try
        {
            logger.Trace("Loading migrated attachment documents.");

            var documents = new List<InternalDocumentRecord>();
            foreach (var attachment in attachments)
            {
                var document = InternalDocumentRecord.TryFindExistingMigratedDocument(this.configuration, this.importEmailAddress, attachment.Id);
                if (document == null)
                {
                    // the attachment may still be migrating, wait and try once more
                    logger.Trace("Attachment {0} not migrated yet, waiting.", attachment.Id);
                    // Joining the current thread with a timeout blocks it for the full 10,000 ms
                    // (ten seconds) before the single retry. Each missing attachment adds that
                    // wait.
                    System.Threading.Thread.CurrentThread.Join(10000);
                    document = InternalDocumentRecord.TryFindExistingMigratedDocument(this.configuration, this.importEmailAddress, attachment.Id);
                    logger.Trace("Retried loading attachment {0}.", attachment.Id);
                    if (document == null)
                    {
                        continue;
                    }
                }

                documents.Add(document);
            }

            return documents;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to load migrated attachment documents for user {0}", new object[] { this.importEmailAddress });
            return null;
        }
    }

    /// <summary>
    /// Persists each channel-to-space pair for the import user so a later finalize or message run
    /// can rebuild teamsChannelToGoogleSpace.
    /// </summary>
    private void SaveTeamsChannelToGoogleSpaceMappings()
    {
        var dbAccess = DbAccessFactory.Create(this.configuration, typeof(InternalTeamChannelToSpaceMapping), this.importEmailAddress, true, true);

        foreach (var mapping in this.teamsChannelToGoogleSpace)
        {
            InternalTeamChannelToSpaceMapping cacheMapping = new InternalTeamChannelToSpaceMapping(this.configuration, this.importEmailAddress);
            cacheMapping.ChannelId = mapping.Key;
            cacheMapping.SpaceName = mapping.Value;
            // Record id joins channel id and space name, for example "C1" and "spaces/S1" give
            // "C1_spaces/S1", so the same pair always produces the same id.
            cacheMapping.Id = mapping.Key + "_" + mapping.Value;
            cacheMapping.UserId = this.importEmailAddress;


            dbAccess.Save(cacheMapping, true);
        }
    }

    /// <summary>
    /// Fills teamsChannelToGoogleSpace from every mapping record whose UserId equals the import
    /// address. Callers invoke it only while the dictionary is empty.
    /// </summary>
    private void BuildTeamsToGoogleSpaceMessageIdMappings()
    {
        // load google space names for each channel id saved during team private chat import

        var dbAccess = DbAccessFactory.Create(this.configuration, typeof(InternalTeamChannelToSpaceMapping), this.importEmailAddress, true, true);

        foreach (var id in dbAccess.GetEntries(nameof(InternalTeamChannelToSpaceMapping.UserId), this.importEmailAddress))
        {
            var mapping = new InternalTeamChannelToSpaceMapping(this.configuration, this.importEmailAddress);
            dbAccess.Load(mapping, id.Id);
            this.teamsChannelToGoogleSpace.Add(mapping.ChannelId, mapping.SpaceName);
        }
    }

    /// <summary>
    /// Creates reaction on message
    /// </summary>        
    private void CreateMessageReactions(InternalChatMessage messageToProcess, string messageName)
    {
        if (messageToProcess.Reactions.Count > 0)
        {
            foreach (var reaction in messageToProcess.Reactions)
            {
                var spaceReactionToCreate = this.importSpaceMessageBuilder.BuildMessageReaction(reaction);
                if (spaceReactionToCreate == null)
                {
                    continue;
                }
                var spaceReaction = this.messageServiceWrapper.CreateSpaceMessageReaction(spaceReactionToCreate, messageName);
                if (spaceReaction == null)
                {
                    logger.Trace(LogMessage.FailedToCreateSpaceReaction, reaction, messageName);
                }
            }
        }
    }

    /// <summary>
    /// Creates one wrapper per member, keyed by the MemberId rewritten from export to import
    /// domain, and then one for the import service account. A second call on the same instance, or
    /// two members with the same rewritten address, makes Dictionary.Add throw. The catch then
    /// stops the remaining members and the service-account wrapper.
    /// </summary>
    private void GetImpersonationWrappers(List<InternalSystemGroupMember> members)
    {
        try
        {
            foreach (var member in members)
            {
                string memberEmail = member.MemberId;
                DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.ExportToImport, this.configuration);
                this.imporSpaceOwnersHangoutServiceWrappers.Add(memberEmail, new GoogleHangoutsServiceWrapper(this.configuration, memberEmail, false));
            }

            string serviceAccountEmail = this.configuration.ImportGoogleServiceAccountEmail;
            this.imporSpaceOwnersHangoutServiceWrappers.Add(serviceAccountEmail, new GoogleHangoutsServiceWrapper(this.configuration, serviceAccountEmail, false, true));
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to create impersonation services for group members");
        }
    }

    private Google.Apis.HangoutsChat.v1.Data.Space CreateOrUpdateSpace(Channel channel)
    {
        // Channel-level results are saved only in pure initialize mode; with finalize mode also
        // on, this method records nothing.
        bool saveImportResult = this.configuration.GoogleSpacesInitializeImportModeMigration && !this.configuration.GoogleSpacesFinalizeImportModeMigration;
        var spaceDisplayName = this.importSpaceMessageBuilder.BuildSpaceDisplayName(this.importEmailAddress, channel.DisplayName);

        try
        {
            var spaceName = string.Empty;
            // A channel mapped in an earlier run is checked first. Only when the service-account
            // wrapper can still fetch that space is it reused.
            if (this.teamsChannelToGoogleSpace.ContainsKey(channel.Id))
            {
                spaceName = this.teamsChannelToGoogleSpace[channel.Id];
            }

            Google.Apis.HangoutsChat.v1.Data.Space space = null;
            if (spaceName != string.Empty)
            {
                // after space was created needing service to import messages/reactions and members and verify import. 
                // space service wrapper is not associated with space and doesn't have permissions to import to space.                    
                var serviceWrapper = this.imporSpaceOwnersHangoutServiceWrappers.FirstOrDefault(x => string.Equals(x.Key, this.configuration.ImportGoogleServiceAccountEmail, StringComparison.OrdinalIgnoreCase)).Value;
                if (serviceWrapper != null)
                {
                    space = serviceWrapper.GetSpace(spaceName);
                }
            }

            // A found space counts as Created, and no new space is made.
            if (space != null)
            {
                logger.Trace(LogMessage.FoundExistingSpaceTemplate, spaceDisplayName);

                if (saveImportResult)
                {
                    ItemResult.SaveOtherImportResult(this.configuration, this.userStatistics, channel.Id, this.importEmailAddress, spaceDisplayName, null, (int)System.Net.HttpStatusCode.Created);
                }

                return space;
            }

            // otherwise build it and create new space
            var spaceToCreate = this.importSpaceMessageBuilder.BuildSpaceFromTeamChannel(this.importEmailAddress, channel, true);


            // create space
            space = this.messageServiceWrapper.CreateSpace(spaceToCreate);

            int status = (int)System.Net.HttpStatusCode.InternalServerError;

            if (space != null)
            {
                // save it in the cache. so we can use it to add members and messages later
                this.teamsChannelToGoogleSpace.Add(channel.Id, space.Name);

                status = (int)System.Net.HttpStatusCode.OK;
            }

            if (saveImportResult)
            {
                ItemResult.SaveOtherImportResult(this.configuration, this.userStatistics, channel.Id, this.importEmailAddress, spaceDisplayName, null, status);
            }

            return space;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to create space for teams channel id {teamsChannelId}", new object[] { channel.Id });

            if (saveImportResult)
            {
                ItemResult.SaveOtherImportResult(this.configuration, this.userStatistics, channel.Id, this.importEmailAddress, spaceDisplayName, null, (int)System.Net.HttpStatusCode.InternalServerError);
            }

            return null;
        }
    }

    /// <summary>
    /// Adds each given member to a space through messageServiceWrapper, skipping those already
    /// present or not found in the Google directory. All outcomes are saved in one batch at the
    /// end.
    /// </summary>
    private void ImportTeamChannelMembership(string spaceName, List<InternalSystemGroupMember> members)
    {
        try
        {
            this.userStatistics.UpdateStatus("Import Team Membership", MigrationState.InProgress);

            List<BatchResult> batchResults = new List<BatchResult>();

            bool isOwner = false;
            // Existing members are read once before the loop, so members added in this loop are
            // not in the list.
            var existingMembersList = this.messageServiceWrapper.GetSpaceMembers(spaceName);

            // Add members to spaces:
            foreach (var member in members)
            {
                string memberEmail = member.MemberId;
                DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.ImportIncludesExport, this.configuration);
                // The item id is built from the rewritten email. The membership below is built
                // from the raw MemberId.
                string itemId = GroupHelper.GetGroupMemberItemId(member.GroupId, memberEmail, member.MemberType, member.MemberStatus, true);


                isOwner = string.Equals(member.MemberType, InternalSystemGroupMember.FIELD_SYSTEM_GROUPMEMBER_MEMBERTYPE_OWNER, StringComparison.OrdinalIgnoreCase);
                Google.Apis.HangoutsChat.v1.Data.Membership membershipToAdd = this.importSpaceMessageBuilder.BuildSpaceMembershipFromTeamsMember(this.configuration, this.adminDirectoryUsers, member.MemberId, isOwner);

                if (membershipToAdd == null)
                {
                    var reason = $"User:{memberEmail} isn't found in google. failed to add user to space:{spaceName}.";

                    logger.Trace(reason);
                    batchResults.Add(new BatchResult($"{itemId}_{spaceName}", (int)System.Net.HttpStatusCode.InternalServerError, ItemResult.STATUS_FAILED, reason));

                    continue;
                }

                // check if user already exists
                if (existingMembersList.Any(x => string.Equals(x.Member.Name, membershipToAdd?.Member?.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    logger.Trace(LogMessage.MemberAlreadyExistsInGoogleSpaceSkipping);
                    batchResults.Add(new BatchResult($"{itemId}_{spaceName}", (int)System.Net.HttpStatusCode.Created, StatusInformation.FILED_ALREADY_EXISTS));
                    continue;
                }


                try
                {
                    logger.Trace(LogMessage.AddingMemberToGoogleSpace, membershipToAdd.Member.Name, spaceName);

                    var space = this.messageServiceWrapper.AddSpaceMember(spaceName, membershipToAdd);
                    // A null response adds no result for that member.
                    if (space != null)
                    {
                        batchResults.Add(new BatchResult($"{itemId}_{spaceName}", (int)System.Net.HttpStatusCode.OK, ItemResult.STATUS_SUCCESS));
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, LogMessage.FailedToAddMemberToSpaceTemplate, membershipToAdd.Member.Name, spaceName);

                    batchResults.Add(new BatchResult($"{itemId}_{spaceName}", (int)System.Net.HttpStatusCode.InternalServerError, ItemResult.STATUS_FAILED));
                }
            }

            if (batchResults.Count > 0)
            {
                // Process Results
                ItemResultsHelper.ProcessResults(this.configuration, null, this.userStatistics, batchResults.ToArray(), MessageType.SpaceMembership, null, this.importEmailAddress);
            }

        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to import teams memebers as members to google spaces for space name {0}", spaceName);

        }
    }

    /// <summary>
    /// Scans spaces visible to the import admin for rehydration cards and records, for each source
    /// space key, the last message id and the Google space name. Only the first page of each
    /// space's messages is read.
    /// </summary>
    private void LoadExistingSpacesTeamIdMappings()
    {
        logger.Trace(LogMessage.LoadingExistingSpaceRehydrateMessages);

        try
        {
            IList<Google.Apis.HangoutsChat.v1.Data.Message> messages;

            foreach (var space in this.googleChatChannelOwnerService.GetSpaces())
            {
                // get rehydration messages put into the space
                messages = this.googleChatChannelOwnerService.GetSpaceMessages(space.Name, 25, "1024", string.Empty)?.Messages;

                if (messages != null && messages.Any())
                {
                    foreach (var message in messages)
                    {
                        if (message.CardsV2 != null && message.CardsV2.Any())
                        {
                            // Rehydration messages are recognised by a CardId that begins with the
                            // rehydration header constant.
                            var messageCard = message.CardsV2.FirstOrDefault(x => x.CardId.StartsWith(StatusInformation.SPACE_REHYDRTION_MESSAGE_HEADER));
                            if (messageCard != null)
                            {
                                // The identifier is carried in the card header's image alt text.
                                string titleText = messageCard.Card?.Header?.ImageAltText;
                                if (string.IsNullOrEmpty(titleText))
                                {
                                    logger.Warn(LogMessage.NoRehydrationIdentifierDataOnMessageSkipping, messageCard.CardId);
                                    // Each break here ends the scan of the current space's
                                    // messages at its first rehydration card, including when the
                                    // card has no identifier text.
                                    break;
                                }

                                var data = this.importSpaceMessageBuilder.ParseGoogleSpaceRehydrationMessageIdentifier(titleText);
                                if (data != null)
                                {
                                    var messageKey = data.SourceSpaceId;
                                    // The first space found for a source key wins; later spaces
                                    // with the same key are ignored.
                                    if (this.spacesRehydrationMessages.Keys.Contains(messageKey))
                                    {
                                        break;
                                    }

                                    this.spacesRehydrationMessages.Add(messageKey, new Tuple<string, string>(data.LastMessageEntryId, space.Name));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, LogMessage.FailedToLoadExistingSpaceTeamMessageMappings);
        }
    }
}
