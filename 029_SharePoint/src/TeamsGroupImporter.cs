/*
 * Imports one group or team into Office 365 through Microsoft Graph and SharePoint. ProcessGroup
 * ensures the destination group exists and stores the group and its state flags. It also resolves
 * the group's SharePoint site and, outside direct migration, adds members and applies team
 * settings. Work then arrives one channel at a time through ProcessTeamChannelMessages: direct
 * migration replays stored chat messages into the destination channel in migration mode, and the
 * other mode builds a conversation document and uploads the channel's files. Direct migration
 * tracks source-to-destination ids in SharePoint metadata lists so that reruns skip messages
 * already posted: one list per export/import pair on the configured site, and one list per channel
 * on the group's own site. ProcessGroup must run before the channel methods, because they read
 * _group, _tempTeamMetadataManager, _tempTeamsSiteUrl and the flags it sets.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Groups.Office365Group;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.O365Group;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using mireza.Migration.SharePoint.O365Group.TeamsMetadata;

using NLog;

using PoweredBy.Localization;

#endregion

/// <summary>
///     Office 365 group importer.
/// </summary>
internal sealed partial class TeamsGroupImporter : IO365GroupImporter
{
    /// <summary>
    ///     The _configuration resolver
    /// </summary>
    private readonly IConfigurationResolver _configurationResolver;

    /// <summary>
    ///     The _generic items.
    /// </summary>
    private List<string> _genericItems = new List<string>();

    /// <summary>
    /// Maps a source chat message id to the id of the message created for it in the destination. It
    /// lives as long as the importer, so top-level messages posted earlier stay available when
    /// replies are remapped. Dictionary.Add accepts each source id only once.
    /// </summary>
    private readonly Dictionary<string, string> _chatMessageTeamMetaDataItemsDestinationCache = new Dictionary<string, string>();

    /// <summary>
    /// Maps a destination channel id to the channel's site URL, which is either a private channel's
    /// drive URL or the team site URL. HandleChannelFileSystemInfoFromMigrationAttribute writes it,
    /// and Channels exposes it.
    /// </summary>
    private readonly Dictionary<string, string> _channelCache = new Dictionary<string, string>();

    /// <summary>
    /// Maps a channel display name to its destination channel id. The direct-migration paths index
    /// it directly, so a name that is not present throws KeyNotFoundException.
    /// ImportChannelDocuments checks ContainsKey and skips the channel instead.
    /// </summary>
    private readonly Dictionary<string, string> _channelCacheBySource = new Dictionary<string, string>();

    /// <summary>
    /// Message entries created during the current MigrateChatMessages call. They are written to the
    /// channel's metadata list in one UpdateMetadata call at the end, then cleared.
    /// </summary>
    private readonly List<TeamMetadataEntry> _teamMetadataItems = new List<TeamMetadataEntry>();
    
    /// <summary>
    /// Built in the constructor by the same GraphServiceFactory as the writer, from the same
    /// resolver. It also holds the user and group caches that member lookups and message building
    /// read through AllUsers.
    /// </summary>
    private readonly IGraphServiceReader _graphServiceReader;

    /// <summary>
    /// Carries the Graph writes in this class: channel message posts, channel and team completion,
    /// group members and owners, channel members and team settings.
    /// </summary>
    private readonly IGraphServiceWriter _graphServiceWriter;

    /// <summary>
    /// Receives status text for progress display. It is also passed to the ItemResult and
    /// ItemResultsHelper calls that record per-item outcomes.
    /// </summary>
    private readonly IUserStatistics _statistics;

    private readonly UserConfiguration _userConfiguration;

    /// <summary>
    /// The import name from the user configuration. It keys the local message store, the result
    /// records and the channel file info entries.
    /// </summary>
    private readonly string _currentUser;

    /// <summary>
    /// Ids of member results already reported by ProcessGroupMembers, kept for the importer's
    /// lifetime.
    /// </summary>
    private readonly HashSet<string> _groupMembersCache = new HashSet<string>();
    /// <summary>
    /// Snapshot of the current channel's metadata list, loaded by ReadTeamsMetaDataCache. It is
    /// replaced for each channel and searched by CheckMetadataExistenceForChatMessage.
    /// </summary>
    private List<TeamMetadataEntry> _currentTeamMetadataItems = new List<TeamMetadataEntry>();

    /// <summary>
    /// Metadata manager bound to the destination group's own SharePoint site. It is created by
    /// ProcessGroup in direct migration and holds the per-channel message lists, so
    /// MigrateChatMessages cannot run before it is set.
    /// </summary>
    private ITeamMetadataManager _tempTeamMetadataManager;

    /// <summary>
    /// Team site URL, stored by ProcessGroup only when a SharePoint Online migration is needed.
    /// Public channels use it as their destination URL.
    /// </summary>
    private string _tempTeamsSiteUrl;

    /// <summary>
    /// Destination group from the last ProcessGroup call. Finalization and the deferred member
    /// import read it.
    /// </summary>
    private InternalO365Group _group;

    /// <summary>
    /// Copied from the group check in ProcessGroup. When true, messages are recorded but not
    /// posted, and finalization is skipped.
    /// </summary>
    private bool _isDirectMigrationFinalized;

    /// <summary>
    /// Team entry found in the pair's metadata list during construction, or null when this pair has
    /// none yet.
    /// </summary>
    private TeamMetadataEntry _teamMetadata;

    /// <summary>
    /// Parsed from the additional data of _teamMetadata. The constructor throws when Parse returns
    /// null for an existing entry.
    /// </summary>
    private DirectMigrationTeamAdditionalData _teamMetadataAdditionalData;

    /// <summary>
    /// Manager for the pair's metadata list on the configured SharePoint URL. It is assigned only
    /// when TeamsDirectMigration is on and is null otherwise.
    /// </summary>
    private readonly ITeamMetadataManager _teamsMetadataManager;

    /// <summary>
    /// ExportName and ImportName joined by a colon; for example, export 'a' and import 'b' give
    /// 'a:b'. It is compared ignoring case with TeamMetadataSourceId.
    /// </summary>
    private readonly string _migrationSourceId;

    /// <summary>
    /// The fixed prefix 'ODFBTeamsMetadata-' followed by the MD5 of the migration source id, so
    /// each export/import pair gets its own list title.
    /// </summary>
    private readonly string _metadataListTitle;

    /// <summary>
    ///     The _logger.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger("Office365GroupImporter");

    /// <summary>
    /// Returns the live dictionary, not a copy, so callers see channels that are added later.
    /// </summary>
    public Dictionary<string, string> Channels => this._channelCache;

    /// <summary>
    ///     Initializes a new instance of the <see cref="TeamsGroupImporter" /> class.
    /// </summary>
    /// <param name="configurationResolver">
    ///     The configuration resolver.
    /// </param>
    /// <param name="statistics">
    ///     The statistics.
    /// </param>
    /// <param name="userConfiguration">
    ///     The user configuration.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// </exception>
    public TeamsGroupImporter(
        IConfigurationResolver configurationResolver,
        IUserStatistics statistics,
        UserConfiguration userConfiguration)
    {
        // All three dependencies are required, and the import name must be non-empty because it
        // keys the message store, the result records and the migration source id.
        ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
        ThrowIf.Argument.IsNull(statistics, nameof(statistics));
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
        ThrowIf.Argument.IsEmpty(userConfiguration.ImportName, nameof(userConfiguration.ImportName));

        this._configurationResolver = configurationResolver;
        this._statistics = statistics;
        this._userConfiguration = userConfiguration;
        this._currentUser = userConfiguration.ImportName;

        IGraphServiceFactory sFactory = new GraphServiceFactory();
        this._graphServiceReader = sFactory.CreateServiceReader(this._configurationResolver);
        this._graphServiceWriter = sFactory.CreateServiceWriter(this._configurationResolver);

        // Loads the group cache for the statistics user straight away. InitialiseGroupCallBack
        // turns each progress count into a status line.
        this._graphServiceReader.InitialiseGroupCache(this._statistics.UserId, this.InitialiseGroupCallBack);

        this._group = null;

        // Direct migration needs the pair's metadata list before any group work: the list is set
        // up, read, and searched for this pair's team entry.
        if (this._configurationResolver.Configuration.TeamsDirectMigration)
        {
            this._migrationSourceId = this._userConfiguration.ExportName
                                      + ":"
                                      + this._userConfiguration.ImportName;
            string hash = StringUtil.MD5(this._migrationSourceId);
            this._metadataListTitle = "ODFBTeamsMetadata-" + hash;

            this._teamsMetadataManager =
                new TeamMetadataManager(
                    this._configurationResolver,
                    this._graphServiceReader,
                    new OneDriveCsomClient(this._configurationResolver),
                    this._configurationResolver.SharePointUrl);
            // Setup comes before the id lookup and the item read, because both find the list by
            // this title.
            this._teamsMetadataManager.SetUpMetadata(this._metadataListTitle);

            string metadataListId = this._teamsMetadataManager.GetMetadataIdByListTitle(this._metadataListTitle);

            List<TeamMetadataEntry> items = this._teamsMetadataManager.GetMetadataItems(metadataListId);

            // Takes the first entry whose source id equals the pair's id, ignoring case. A null
            // item list leaves _teamMetadata unset.
            TeamMetadataEntry currentTeam = items?.FirstOrDefault(i =>
                string.Equals(i.TeamMetadataSourceId, this._migrationSourceId, StringComparison.InvariantCultureIgnoreCase));

            if (currentTeam != null)
            {
                this._teamMetadata = currentTeam;
                this._teamMetadataAdditionalData =
                    DirectMigrationTeamAdditionalData.Parse(this._teamMetadata.TeamMetadataAdditionalData);

                // An existing entry whose additional data does not parse stops construction, so
                // the importer never holds a team entry without its flags.
                if (this._teamMetadataAdditionalData == null)
                {
                    throw new Exception("The Additional Data was not set correctly");
                }
            }
        }      
    }

    /// <summary>
    ///     The process group.
    /// </summary>
    /// <param name="systemGroup">
    ///     The system group.
    /// </param>
    /// <returns>
    ///     The <see cref="InternalO365Group" />.
    /// </returns>
    /// <exception cref="MicrosoftGroupTeamException">
    /// </exception>
    /// <exception cref="Exception">
    /// </exception>
    public InternalO365Group ProcessGroup(InternalSystemGroup systemGroup)
    {
        ThrowIf.Argument.IsNull(systemGroup, nameof(systemGroup));
        InternalO365Group o365Group;
        try
        {
            // The user cache is requested on every call. Member resolution and message building
            // later read it through AllUsers.
            this._graphServiceReader.InitialiseUsersCache(this._userConfiguration.ImportName, this.InitialiseUsersCallback);
            _logger.Debug("Processing Group {0}", systemGroup.Name);

            // The admin's owned objects are fetched only when the admin is in the user cache. A
            // failure is logged and leaves _genericItems at its previous value.
            if (this._graphServiceReader.AllUsers != null
                && this._graphServiceReader.AllUsers.ContainsKey(this._configurationResolver.AdminUserName))
            {
                try
                {
                    this._genericItems = this._graphServiceReader
                        .GetCachedUserOwnedObjects(this._graphServiceReader.AllUsers[this._configurationResolver.AdminUserName].UniqueId, Direction.Import);
                }
                catch (Exception e)
                {
                    _logger.Error(e, LanguageResource.GetLanguageResource("Office365GroupProcessGuidFailure"), this._configurationResolver.AdminUserName);
                }
            }

            this._statistics.UpdateStatus(SharePointConstants.CheckPermissionNameCompleted, MigrationState.InProgress);

            // A stop request aborts before the destination group is created or changed. The
            // exception is logged and rethrown by the catch below.
            if (Controller.Stop)
            {
                throw new MicrosoftGroupTeamException(LanguageResource.GetLanguageResource("INFOStopCommandReceived"));
            }

            // Ensure the group exists in Office 365
            var checkExistCreateGroup = this.CheckExistCreateGroup(systemGroup, this._configurationResolver.Configuration.TeamsDirectMigration);
            o365Group = checkExistCreateGroup.Group;

            // Without a destination group nothing else can run, so a missing result is fatal for
            // this item.
            if (o365Group == null)
            {
                throw new MicrosoftGroupTeamException("Group result is null for Group: " + systemGroup.Name);
            }

            // These flags steer the rest of the run. The finalized flag gates message posting and
            // finalization, and the two existence flags decide whether ProcessGroupMembers first
            // reads the current members.
            this._isDirectMigrationFinalized = checkExistCreateGroup.IsDirectMigrationFinalized;
            this._groupExistsInDestination = checkExistCreateGroup.GroupExistsInDestination;
            this._groupIdExistsInMigrationHistory = checkExistCreateGroup.GroupIdExistsInMigrationHistory;
            this._group = o365Group;

            // Created only on the first call that reaches here; later calls keep the existing
            // manager.
            if (this._configurationResolver.Configuration.TeamsDirectMigration && this._tempTeamMetadataManager == null)
            {
                // The group's own site URL hosts the per-channel message metadata lists.
                string tmpSiteUrl = this._graphServiceReader.GetO365GroupSharePointUrl(o365Group.GroupId);

                var oneDriveClient = new OneDriveCsomClient(this._configurationResolver);

                this._tempTeamMetadataManager =
                    new TeamMetadataManager(
                        this._configurationResolver,
                        this._graphServiceReader,
                        oneDriveClient,
                        tmpSiteUrl);
            }

            // Add the group members
            if (!this._configurationResolver.Configuration.TeamsDirectMigration)
            {
                // Outside direct migration, members are added now. In direct migration they are
                // added only after the team is completed, in ProcessTeamChannelMessages.
                this.ProcessGroupMembers(o365Group);
            }

            // Check to see if we need to do any SharePoint online migration, i.e. Documents or Site content
            if (this.CheckIfSharePointOnlineMigrationIsNeeded())
            {
                // The site URL is needed for document upload and as the destination URL of public
                // channels through _tempTeamsSiteUrl. Without it no SharePoint content can be
                // processed, so an empty URL throws.
                o365Group.SharePointUrl = this._graphServiceReader.GetO365GroupSharePointUrl(o365Group.GroupId);
                this._tempTeamsSiteUrl = o365Group.SharePointUrl;

                if (string.IsNullOrEmpty(o365Group.SharePointUrl))
                {
                    throw new SharePointImporterException(
                        "Team is provisioned, but SharePoint Url is null. Unable to process user documents or site content.");
                }
            }

            // Team-only steps: settings are applied here only outside direct migration, because
            // direct migration applies them at finalization. Channel member handling runs in both
            // modes.
            if (this._userConfiguration.ObjectType == UserType.MicrosoftTeam)
            {
                // Update the team settings
                if (!this._configurationResolver.Configuration.TeamsDirectMigration)
                {
                    this.ProcessOffice365TeamPropertiesAsync(o365Group);
                }
                
                this.ProcessO365TeamChannelMembers(o365Group);

                this._statistics.UpdateStatus(SharePointConstants.CheckPermissionNameCompleted, MigrationState.InProgress);
            }
            // Updating the Groups Properties after adding the admin and members to the group!!
            if (!this._configurationResolver.Configuration.TeamsDirectMigration)
            {
                this.UpdateGroupProperties(o365Group);
            }
        }
        catch (Exception exc)
        {
            _logger.Error(exc, LanguageResource.GetLanguageResource("Office365GroupError"));
            // Errors are logged once here and rethrown unchanged to the caller.
            throw;
        }

        return o365Group;
    }

    /// <summary>
    /// True when documents are requested, or when channel messages are exported with files
    /// (FilesOnly or FilesAndMessages). Any other export type, on its own, needs no SharePoint
    /// site.
    /// </summary>
    private bool CheckIfSharePointOnlineMigrationIsNeeded()
    {
        return this._userConfiguration.ProcessDocuments
               || this._configurationResolver.Configuration.ExportChannelMessageType == ExportChatMessage.FilesOnly
               || this._configurationResolver.Configuration.ExportChannelMessageType == ExportChatMessage.FilesAndMessages;
    }

    /// <summary>
    /// Status callback for the cache load. For example, count 40 with isUser false formats the
    /// EntityMessage resource with the group label and 40.
    /// </summary>
    private void InitialiseGroupCallBack(int count, bool isUser)
    {
        this._statistics.UpdateStatus(
            string.Format(LanguageResource.GetLanguageResource("EntityMessage"),
                isUser ? LanguageResource.GetLanguageResource("D4OHelperUsers") : LanguageResource.GetLanguageResource("GroupLabel"), count),
            MigrationState.InProgress);
    }

    private void UpdateGroupProperties(InternalO365Group o365Group)
    {
        // A null group throws. A group with an empty name is logged and left unchanged.
        ThrowIf.Argument.IsNull(o365Group, nameof(o365Group));

        if (string.IsNullOrEmpty(o365Group.Name))
        {
            _logger.Debug("Group name is empty for Id {0}. Unable to process group", o365Group.Id);
            return;
        }

        // Only the display name, and the description when it is present, are put on the Graph
        // group model.
        Microsoft.Graph.Models.Group newGroup = new Microsoft.Graph.Models.Group()
                                                {
                                                    DisplayName = o365Group.Name
                                                };

        if (!string.IsNullOrEmpty(o365Group.Description))
        {
            newGroup.Description = o365Group.Description;
        }
        
        //Can't change display name of Office 365 groups - https://docs.microsoft.com/en-us/graph/teams-limitations#group-resource-behavior
    }

    public void ProcessTeamChannelMessages(MicrosoftTeamChannelMessageArgs args)
    {
        if (this._configurationResolver.Configuration.TeamsDirectMigration)
        {
            // Messages are replayed only when the channel has stored message ids, but the
            // finalization below still runs for channels with none.
            if (args.ChatIds?.Count > 0)
            {
                this.MigrateChatMessages(args, this._isDirectMigrationFinalized);
            }

            // Finalization runs once per channel and completes the team only on the last channel.
            // Members are added once, after the team is completed, because a team still in
            // migration mode does not take them.
            if (this._configurationResolver.Configuration.FinalizeTeamsDirectMigration && !this._isDirectMigrationFinalized)
            {
                this.FinalizeTeamsDirectMigrationChannel(args);

                if (args.IsLastChannelToProcess)
                {
                    this.FinalizeTeamsDirectMigrationTeam(args);
                    this.ProcessGroupMembers(this._group);
                }
            }
        }
        else
        {
            this.ImportChannelDocuments(args);
        }
    }


    private void FinalizeTeamsDirectMigrationChannel(MicrosoftTeamChannelMessageArgs args)
    {
        // Repeats the configuration check so the method does nothing on its own when finalization
        // is off.
        if(!this._configurationResolver.Configuration.FinalizeTeamsDirectMigration) return;

        _logger.Trace("FinalizeTeamsDirectMigration");
        ThrowIf.Argument.IsNull(args, nameof(args));

        string channelDisplayName = null;

        // The display name comes from the ChannelDetails bag and may be missing. A channel without
        // one is skipped.
        if (args.ChannelDetails.TryGetValue("DisplayName", out object displayName))
        {
            channelDisplayName = displayName.ToString();
        }

        if (string.IsNullOrEmpty(channelDisplayName))
        {
            _logger.Debug("Channel display name is empty for displayName {0}.", channelDisplayName);
            return;
        }

        // A name that is not mapped throws KeyNotFoundException to ProcessTeamChannelMessages.
        var channelId = this._channelCacheBySource[channelDisplayName];
        var teamId = args.GroupId;

        _logger.Trace("ManagedMigration_InProgress {0} {1}",
                LanguageResource.GetLanguageResource("MigrationStatusChannelUpdateLabel"),
                channelId
        );

        // The group id is passed as the team id. Completion is requested for this single channel.
        this._graphServiceWriter.CompleteChannelMigration(teamId, channelId);
    }


    private void FinalizeTeamsDirectMigrationTeam(MicrosoftTeamChannelMessageArgs args)
    {
        if (!this._configurationResolver.Configuration.FinalizeTeamsDirectMigration) return;

        _logger.Trace("FinalizeTeamsDirectMigration");

        // The group id doubles as the team id for completion.
        var teamId = args.GroupId;

        // Completion is requested only for the last channel, although settings and the metadata
        // update below run on every call.
        if (args.IsLastChannelToProcess)
        {
            _logger.Trace(LanguageResource.GetLanguageResource("CompleteTeamMigrationMgs"), teamId);

            this._graphServiceWriter.CompleteTeamMigration(teamId);
        }

        // Settings and group properties are applied here in direct migration, because ProcessGroup
        // skips them in that mode.
        this.ProcessOffice365TeamPropertiesAsync(this._group);
        this.UpdateGroupProperties(this._group);

        // Marks the pair as finalized and keeps the team's email alongside it in the stored
        // additional data.
        var newData = new DirectMigrationTeamAdditionalData()
        {
            IsFinalized = true,
            TeamEmail = this._group.Email,
        };

        // The list id and its items are read again here. Only a Team-type entry whose source id
        // matches this pair, ignoring case, qualifies.
        var metadataItemsListId = this._teamsMetadataManager.GetMetadataIdByListTitle(this._metadataListTitle);

        TeamMetadataEntry currentTeam = this._teamsMetadataManager
            .GetMetadataItems(metadataItemsListId)
            .FirstOrDefault(t => t.TeamMetadataItemType == TeamMetadataItemType.Team &&
                string.Equals(t.TeamMetadataSourceId, this._migrationSourceId, StringComparison.InvariantCultureIgnoreCase));

        // When there is no such entry, nothing is persisted and no error is raised.
        if (currentTeam != null)
        {
            currentTeam.TeamMetadataAdditionalData = newData.ToString();

            this._teamsMetadataManager.UpdateMetadata(metadataItemsListId,
                             new List<TeamMetadataEntry>()
                             {
                                 currentTeam
                             },
                             true);
        }
    }

    /// <summary>
    /// Process SharePoint Online Migration tasks
    /// </summary>
    /// <param name="args"></param>
    public void ImportChannelDocuments(MicrosoftTeamChannelMessageArgs args)
    {
        // Every failure below, the argument checks included, is caught at the end and only logged;
        // none reaches the caller.
        try
        {
            ThrowIf.Argument.IsNull(args, nameof(args));
            ThrowIf.Argument.IsNull(args.OneDriveImporter, nameof(args.OneDriveImporter));
            ThrowIf.Argument.IsNull(args.SharePointOnlineService, nameof(args.SharePointOnlineService));
            ThrowIf.Argument.IsNull(args.ChannelDetails, nameof(args.ChannelDetails));
            ThrowIf.Argument.IsNull(args.ChatIds, nameof(args.ChatIds));
            ThrowIf.Argument.IsNull(args.GroupId, nameof(args.GroupId));

            // Empty names are allowed while the library is chosen. They are rejected only by the
            // two checks after that.
            string channelDisplayName = string.Empty;
            string channelUserDisplayName = string.Empty;
            SharePointDocumentLibrary documentLibrary;

            // May not always have this property
            if (args.ChannelDetails.TryGetValue("DisplayName", out object displayName))
            {
                channelDisplayName = displayName.ToString();
            }

            if (args.ChannelDetails.TryGetValue("UserDisplayName", out object userDisplayName))
            {
                channelUserDisplayName = userDisplayName.ToString();
            }
            
            // User-level sources (a mailbox with a SharePoint service, or a OneDrive) import into
            // an existing library of the user's site. Every other source uses the group site or
            // the private channel's site.
            if ((args.SharePointOnlineService != null && this._userConfiguration.ObjectType == UserType.Mailbox)
                || this._userConfiguration.ObjectType == UserType.OneDrive)
            {
                // SPO for users (multiple libraries)
                var siteLists = args.SharePointOnlineService?.SiteLists;
                
                if (this._userConfiguration.ObjectType == UserType.Mailbox)
                {
                    // A mailbox takes the first site list whose base template is 700. When no site
                    // lists are available, it throws.
                    var defaultList = siteLists?.FirstOrDefault(l => l.Value.BaseTemplate == 700);
                    if (defaultList == null)
                    {
                        throw new MicrosoftGroupTeamException("Unable to determine import library (no document libraries available in target).");
                    }

                    documentLibrary = new SharePointDocumentLibrary
                    {
                        Id = defaultList.Value.Value.Id.ToString(), 
                        IsDefault = true,
                        Name = defaultList.Value.Value.Title,
                        IsOffice365Group = true
                    };
                }
                else
                {
                    // A OneDrive takes the oldest list whose title equals the user's given name,
                    // so duplicate titles resolve to the first one created.
                    var defaultList = siteLists?.OrderBy(l => l.Value.Created).FirstOrDefault(l => l.Value.Title == this._userConfiguration.GivenName);
                    if (defaultList == null)
                    {
                        throw new MicrosoftGroupTeamException(GraphErrorMessages.DefaultSharePointListNotFound +
                                                              this._userConfiguration.GivenName +
                                                              ")." + GraphErrorMessages.CheckSharePointOnline);
                    }
                    
                    documentLibrary = new SharePointDocumentLibrary
                    {
                        Id = defaultList.Value.Value.Id.ToString(), 
                        IsDefault = true,
                        Name = defaultList.Value.Value.Title,
                        IsOffice365Group = true
                    };
                }
            }
            else
            {

                List <Microsoft.Graph.Models.List> targetLibrary;
                // Public channels keep their files in the group's site. A private channel has its
                // own site, found from the channel URL.
                if (!args.IsPrivateChannel)
                {
                    targetLibrary = this._graphServiceReader.GetO365GroupSharePointLists(args.GroupId);
                }
                else
                {
                    // A private channel without a URL, or whose site cannot be resolved, is
                    // skipped with a debug message rather than treated as an error.
                    if (string.IsNullOrEmpty(args.ChannelUrl))
                    {
                        _logger.Debug("Skipping Team Channel Messages for GroupName '{0}' [{1}], the ChannelUrl is not specified.", channelUserDisplayName, args.GroupId);
                        return;
                    }
                    
                    // Splits the channel URL into host and path for the site lookup.
                    O365GroupHelper.GetHostAndPath(args.ChannelUrl, out string siteHost, out string sitePath, false, false);

                    var channelSiteId = this._graphServiceReader.GetSharePointSite(sitePath, siteHost)?.Id;
                    if (string.IsNullOrEmpty(channelSiteId))
                    {
                        _logger.Debug("Skipping Team Channel Messages for GroupName '{0}' [{1}], the SharePoint Site Id could not be retrieved from Url '{2}'.", channelUserDisplayName, args.GroupId);
                        return;
                    }

                    targetLibrary = this._graphServiceReader.GetSiteSharePointLists(channelSiteId, null);
                }
                
                // A null list result skips the channel. An empty list throws, and the outer catch
                // logs it as an error.
                if (targetLibrary == null)
                {
                    _logger.Debug("Skipping Team Channel Messages for GroupName '{0}' [{1}], we could not find the site library.", channelUserDisplayName, args.GroupId);
                    return;
                }
                
                if (!CollectionChecks.HasItems(targetLibrary))
                {
                    throw new MicrosoftGroupTeamException(string.Format(GraphErrorMessages.TeamSharePointListsNotFound, args.GroupId));
                }

                _logger.Debug("Processing Team Channel '{0}' for '{1}', target document library: {2}", args.GroupId, string.Join(", ", targetLibrary.Select(l => l.Name)));

                // The library is matched against DisplayName by the configured name, ignoring
                // case; for example, a configured 'documents' matches 'Documents'. No match
                // throws.
                var queryResultsDrive = targetLibrary.FirstOrDefault(l => this._configurationResolver.Configuration.Office365GroupDocumentLibraryName.Equals(l.DisplayName, StringComparison.OrdinalIgnoreCase));

                if (queryResultsDrive == null)
                {
                    var message = string.Format(LanguageResource.GetLanguageResource("Office365GroupUsingSharePointLibraryNotFound"),
                        this._configurationResolver.Configuration.Office365GroupDocumentLibraryName,
                        args.GroupId);
                    _logger.Debug(message);
                    throw new MicrosoftGroupTeamException(message);
                }

                // Unlike the user-level libraries, this library is not flagged IsOffice365Group.
                documentLibrary = new SharePointDocumentLibrary
                {
                    Id = queryResultsDrive.Id,
                    IsDefault = true,
                    Name = queryResultsDrive.DisplayName,
                };
            }

            // Both names must be present before any upload. A missing one throws and ends in the
            // outer catch.
            ThrowIf.Argument.IsEmpty(channelDisplayName, nameof(channelDisplayName));
            ThrowIf.Argument.IsEmpty(channelUserDisplayName, nameof(channelUserDisplayName));

            // Prepares the chosen library on the service before the conversation document is
            // exported to it.
            args.SharePointOnlineService?.InitialiseLibrary(documentLibrary, false);
            
            // Catch for any users that failed to create channels
            if (this._userConfiguration.ObjectType == UserType.MicrosoftTeam && !this._channelCacheBySource.ContainsKey(channelDisplayName))
            {
                _logger.Debug(string.Format("We do not have a channel ({0}) to migrate for '{1}'...", channelDisplayName, args.GroupId));
                return;
            }
            
            // Builds and uploads the channel's conversation document. It returns the uploaded
            // files, or an empty list on failure.
            var documents = ProcessChatMessages(
                args.OneDriveImporter,
                args.GroupId,
                channelDisplayName,
                channelUserDisplayName,
                args.ChatIds,
                documentLibrary);

            // Non-team sources can reach here without a channel mapping. They stop after the
            // upload because there is no destination channel to summarise into.
            if (!this._channelCacheBySource.ContainsKey(channelDisplayName))
            {
                return;
            }

            var targetChannelId = this._channelCacheBySource[channelDisplayName];
            // The summary post needs both a non-empty group id and a mapped channel id.
            if (args.GroupId != Guid.Empty && !string.IsNullOrEmpty(targetChannelId))
            {
                this.CreateChatMessageSummaryAsync(
                    args.GroupId,
                    targetChannelId,
                    documents);
            }
        }
        catch (Exception err)
        {
            _logger.Error(err, GraphErrorMessages.ProcessChannelError, err.Message);
        }
    }

    /// <summary>
    /// Replays the stored messages of one channel into its destination channel in migration mode.
    /// For each requested message id it loads the stored entries and skips those already in the
    /// channel's metadata list. It posts top-level messages before replies and records each
    /// outcome. New source/destination pairs go to the metadata list in one batch at the end, and
    /// all errors are logged and swallowed.
    /// </summary>
    public void MigrateChatMessages(
        MicrosoftTeamChannelMessageArgs args,
        bool isDirectMigrationFinalized)
    {
        try
        {
            ThrowIf.Argument.IsNull(args, nameof(args));

            string channelDisplayName = string.Empty;
            string channelUserDisplayName = string.Empty;

            // May not always have this property
            if (args.ChannelDetails.TryGetValue("DisplayName", out object displayName))
            {
                channelDisplayName = displayName.ToString();
            }

            if (args.ChannelDetails.TryGetValue("UserDisplayName", out object userDisplayName))
            {
                channelUserDisplayName = userDisplayName.ToString();
            }

            // A channel that is not in _channelCacheBySource throws here, and the outer catch logs
            // and skips the whole channel.
            var channelId = this._channelCacheBySource[channelDisplayName];
            Configuration configuration = this._configurationResolver.Configuration;
            var chatMessageIds = args.ChatIds;
            var groupId = args.GroupId;

            // Opens the local store of exported chat messages for the current user.
            IDbAccess chatMessageStore = DbAccessFactory.Create(configuration, typeof(InternalChatMessage), this._currentUser, true, false, false);

            // Each channel gets its own metadata list on the group site, named from a fixed prefix
            // plus the MD5 of the display name, so each channel name maps to its own list.
            string channelHash = StringUtil.MD5(channelDisplayName, false);
            string metadataListTitle = StringTable.GetString(-1728252181) + channelHash;
            _logger.Debug(StringTable.GetString(-1728252262), channelDisplayName, metadataListTitle);

            // The list is set up and its current entries loaded before anything is posted, so
            // messages recorded by an earlier run are recognised and skipped.
            this._tempTeamMetadataManager.SetUpMetadata(metadataListTitle);
            string metadataListId = this._tempTeamMetadataManager.GetMetadataIdByListTitle(metadataListTitle);

            ReadTeamsMetaDataCache(metadataListId);

            foreach (var chatMessageId in chatMessageIds)
            {
                // Entries are filtered on three keys: the current user, the channel name and the
                // requested message id.
                TableEntry[] entries = chatMessageStore.GetEntries(
                    new Dictionary<string, object>
                    {
                        { StringTable.GetString(-1728252340), this._currentUser },
                        { StringTable.GetString(-1728252293), channelDisplayName },
                        { StringTable.GetString(-1728252309), chatMessageId }
                    },
                    false);

                var collectionResults = new List<InternalChatMessage>();
                var replyMessages = new List<InternalChatMessage>();

                foreach (var entry in entries)
                {
                    var chatMessage = new InternalChatMessage(configuration, this._currentUser);

                    // An entry that fails to load is skipped without a result record.
                    if (!chatMessage.Load(entry.Id))
                    {
                        continue;
                    }

                    var sourceId = chatMessage.Id;

                    // A message already present in the metadata list is recorded as existing (201)
                    // and not posted again.
                    if (CheckMetadataExistenceForChatMessage(sourceId))
                    {
                        ItemResult.SaveChatMessageImportResult(
                            configuration,
                            this._statistics,
                            sourceId,
                            this._currentUser,
                            LanguageResource.GetLanguageResource("KeywordExists"),
                            null,
                            201);

                        continue;
                    }

                    // An empty ReplyToId marks a top-level message. Only the empty string counts,
                    // so any other value, null included, sends the message to the reply list.
                    if (chatMessage.ReplyToId == "")
                    {
                        collectionResults.Add(chatMessage);
                    }
                    else
                    {
                        replyMessages.Add(chatMessage);
                    }
                }

                // Top-level messages are posted first so that their destination ids are in the
                // destination cache before any reply looks for them.
                foreach (var chatMessage in collectionResults)
                {
                    var id = chatMessage.Id;

                    try
                    {
                        // Rebuilds the stored message for the destination, using the cached user
                        // list.
                        var newChatMessage =
                            TeamsToTeamsChatMessageBuilder.BuildMessage(configuration, this._currentUser, chatMessage, this._graphServiceReader.AllUsers, true);

                        // After finalization nothing is posted: each message is recorded as 500
                        // with the DirectMigrationCompleted text plus the channel's user display
                        // name.
                        if (isDirectMigrationFinalized)
                        {
                            ItemResult.SaveChatMessageImportResult(
                                configuration,
                                this._statistics,
                                chatMessage.Id,
                                this._currentUser,
                                LanguageResource.GetLanguageResource(
                                    "DirectMigrationCompleted") + channelUserDisplayName,
                                null,
                                500);
                        }
                        else
                        {
                            var message = this._graphServiceWriter.CreateChannelMessageInMigrationMode(
                                groupId,
                                channelId,
                                newChatMessage,
                                false);

                            // The pair is queued for the metadata list and also cached in memory
                            // for reply remapping.
                            AddToMetadataItems(id, message.Id);

                            this._chatMessageTeamMetaDataItemsDestinationCache.Add(id, message.Id);

                            ItemResult.SaveChatMessageImportResult(
                                configuration,
                                this._statistics,
                                chatMessage.Id,
                                this._currentUser,
                                "Import Successful",
                                null,
                                200);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure affects only this message: it is logged and recorded as 500,
                        // and the loop continues.
                        _logger.Error(e, "Fatal (while migrating Teams messages): " + e.Message);

                        ItemResult.SaveChatMessageImportResult(
                            configuration,
                            this._statistics,
                            chatMessage.Id,
                            this._currentUser,
                            LanguageResource.GetLanguageResource("SPOCreateFolderWarning"),
                            e,
                            500);
                    }
                }

                // Replies for this message id run only after all its top-level messages.
                foreach (var chatMessage in replyMessages)
                {
                    var id = chatMessage.Id;

                    try
                    {
                        var newChatMessage =
                            TeamsToTeamsChatMessageBuilder.BuildMessage(configuration, this._currentUser, chatMessage, this._graphServiceReader.AllUsers, true);

                        if (isDirectMigrationFinalized)
                        {
                            ItemResult.SaveChatMessageImportResult(
                                configuration,
                                this._statistics,
                                chatMessage.Id,
                                this._currentUser,
                                LanguageResource.GetLanguageResource(
                                    "DirectMigrationCompleted") + channelUserDisplayName,
                                null,
                                500);
                        }
                        else
                        {
                            // We need to replace the old replyId with the new collection replyId because the Id obtained from the export
                            // Is different from the destination result
                            if (this._chatMessageTeamMetaDataItemsDestinationCache.TryGetValue(newChatMessage.ReplyToId, out string valueToReplace))
                            {
                                newChatMessage.ReplyToId = valueToReplace;
                            }

                            // A reply whose parent was not found in the cache is posted with its
                            // original ReplyToId.
                            var message = this._graphServiceWriter.CreateChannelMessageInMigrationMode(
                                groupId,
                                channelId,
                                newChatMessage,
                                true);

                            // Replies are queued for the metadata list but not added to the
                            // destination cache, so a reply is never used as another reply's
                            // parent.
                            AddToMetadataItems(id, message.Id);

                            ItemResult.SaveChatMessageImportResult(
                                configuration,
                                this._statistics,
                                chatMessage.Id,
                                this._currentUser,
                                "Import Successful",
                                null,
                                200);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Fatal (while migrating Teams replies): " + e.Message);

                        ItemResult.SaveChatMessageImportResult(
                            configuration,
                            this._statistics,
                            chatMessage.Id,
                            this._currentUser,
                            LanguageResource.GetLanguageResource("SPOCreateFolderWarning"),
                            e,
                            500);
                    }
                }
            }

            //always push to the target metadata item cache...
            this._tempTeamMetadataManager.UpdateMetadata(metadataListId, this._teamMetadataItems, false);
            // Clearing keeps the next channel from writing these entries again.
            this._teamMetadataItems.Clear();
        }
        catch (Exception err)
        {
            _logger.Error(err, "ProcessO365TeamChannelsMessages: " + err.Message);
        }            
    }

    /// <summary>
    /// Process the file attachment if present
    /// </summary>
    private void ProcessAttachmentIfExistAsync(
        UploadedDocument item,
        Exception processException)
    {
        // With an exception, the export side is still recorded as success (200), while the import
        // side is recorded as a copy error (500) that carries the exception. Otherwise both sides
        // are recorded as 200 under 'File'.
        if (processException != null)
        {
            // Original attachment file result
            ItemResult.SaveOtherExportResult(
                this._configurationResolver.Configuration,
                this._statistics,
                item.Id,
                this._currentUser,
                "File",
                null,
                200);

            // Copied attachment file result
            ItemResult.SaveOtherImportResult(
                this._configurationResolver.Configuration,
                this._statistics,
                item.Id,
                this._currentUser,
                LanguageResource.GetLanguageResource("Office365GroupChannelMessageFileCopyError"),
                processException,
                500);

            return;
        }

        ItemResult.SaveOtherExportResult(
            this._configurationResolver.Configuration,
            this._statistics,
            item.Id,
            this._currentUser,
            "File",
            null,
            200);
        
        ItemResult.SaveOtherImportResult(
            this._configurationResolver.Configuration,
            this._statistics,
            item.Id,
            this._currentUser,
            "File",
            null,
            200);
    }

    private static bool DidChannelMemberChangeRoleToOwner(
        ChannelMember channelMemberToBeChecked,
        List<ChannelMember> members)
    {
        // A null member or list gives false. Otherwise the result is true when no listed member
        // with the same UserId already holds the owner role; for example, 'u1' listed as owner
        // gives false.
        if (channelMemberToBeChecked == null
            || members == null)
        {
            return false;
        }

        return !members.Any(existingChannelMember =>
            existingChannelMember != null
            && !string.IsNullOrEmpty(existingChannelMember.UserId)
            && existingChannelMember.UserId.Equals(channelMemberToBeChecked.UserId)
            && existingChannelMember.Roles.Contains(SharePointConstants.ChannelMemberOwnerKey));
    }

    private void ProcessO365TeamChannelMemberAsync(
        InternalO365Group o365Group,
        List<ChannelMember> membersToProcess,
        Channel channel)
    {
        // Pushes channel member updates and repeats until the channel reports every pending member
        // or the tries run out. incrementTry is checked before it is incremented, so up to 11
        // passes run (tries 0 to 10), with no wait between them.
        var incrementTry = 0;
        const int MaxTries = 10;
        var reuse = true;

        _logger.Debug("ProcessChannel-ChannelMembers", LanguageResource.GetLanguageResource("ManagedMigration_Process"), string.Join(", ", membersToProcess.Select(m=>m.UserId))) ;
        while (reuse)
        {
            // Process Pending channel owners
            for (var i = membersToProcess.Count - 1; i >= 0; i--)
            {
                // Walking the list backwards keeps earlier indices valid when RemoveAt drops a
                // member whose update failed.
                try
                {
                    var memberToProcess = membersToProcess[i];
                    var result = this._graphServiceWriter.UpdateChannelMember(o365Group.GroupId, channel.Id, memberToProcess, new List<HttpStatusCode> { HttpStatusCode.NotFound });
                    _logger.Debug("Resulting member/status", result.Item1, result.Item2);
                    
                }
                catch (Exception e)
                {
                    _logger.Error(e, LanguageResource.GetLanguageResource("ManagedMigration_MembersFailedToProcess"), e.Message);
                    // A member whose update throws is dropped and not retried in later passes.
                    membersToProcess.RemoveAt(i);
                }
            }

            // Members that the channel reports are removed from the pending list, matched by
            // UserId ignoring case. An empty or unreadable member list ends the method at once.
            var members = this._graphServiceReader.GetChannelMembers(o365Group.GroupId, channel.Id);
            if (members == null || !CollectionChecks.HasItems(members))
            {
                _logger.Debug("ProcessChannel-ChannelMembers", LanguageResource.GetLanguageResource("Update_CantReadChannelMembers"));
                return;
            }

            _logger.Debug("ProcessChannel-ChannelMembers", LanguageResource.GetLanguageResource("Members"), string.Join(", ", members.Select(m=>m.UserId)));
            foreach (var channelMember in members)
            {
                var index = membersToProcess.FindIndex(m =>
                    !string.IsNullOrEmpty(m.UserId) &&
                    m.UserId.Equals(channelMember.UserId, StringComparison.OrdinalIgnoreCase));

                if (index != -1)
                {
                    _logger.Debug(LanguageResource.GetLanguageResource("ManagedMigration_Matched"), "UserId", channelMember.UserId, " Index: ", index);
                    membersToProcess.RemoveAt(index);
                }
                else
                {
                    _logger.Debug(LanguageResource.GetLanguageResource("ManagedMigration_NotMatched"), "UserId", channelMember.UserId);
                }
            }

            if (incrementTry >= MaxTries)
            {
                _logger.Debug("ProcessChannelMembers", LanguageResource.GetLanguageResource("ManagedMigration_MaxTries"));
                reuse = false;
            }

            // An empty pending list means every member has been seen in the channel, so the loop
            // ends.
            if (!CollectionChecks.HasItems(membersToProcess))
            {
                reuse = false;
            }

            incrementTry++;
        }
    }

    private bool HandleChannelFileSystemInfoFromMigrationAttribute(
        Guid groupId, Channel channel, string channelId, bool isPrivateChannel)
    {
        // Records where a channel's files live. A private channel needs its own drive item, which
        // may not be ready yet, so one retry follows a five-minute wait. Public channels use the
        // team site URL. The result is false only for a private channel whose drive cannot be
        // found.
        Microsoft.Graph.Models.DriveItem result = null;

        if (isPrivateChannel)
        {
            try
            {
                result = this.GetChannelFileSystemInfo(groupId, channel.Id, channel.DisplayName);
                if (result == null)
                {
                    _logger.Debug("The document library cannot be found in the first attempt (repeating after a sleep...). The Channel (::tab::{0}) may not be ready to support migration.", channel.DisplayName);
                    this._statistics.UpdateStatus("WAITING_CREATE_CHANNEL_SPACE: " + channel.DisplayName, MigrationState.InProgress);

                    // Blocks this thread for 300000 ms, five minutes, before the single retry.
                    Thread.CurrentThread.Join(300000);
                    result = this.GetChannelFileSystemInfo(groupId, channel.Id, channel.DisplayName);
                }
            }
            catch (Exception err)
            {
                // Errors during the lookup are logged and then treated like a missing drive.
                _logger.Error(err, "PrivateChannel Issue checking for Document Library Tab", StringTable.GetString(-1728257527), groupId, channel.Id, O365GroupHelper.TryGetUserFriendlyMessage(err));
            }
        }

        //the top level we load at all times...
        var chanFileInfoService =
            new ChannelFileSystemInfoHelper(this._configurationResolver.Configuration, this._currentUser);

        // Only private channels can fail here; a public channel continues even when
        // _tempTeamsSiteUrl is null.
        if (result == null && isPrivateChannel)
        {
            _logger.Debug("The Channel ({0}) may not be ready to support migration.", channel.DisplayName, channel.Id);
            return false;
        }

        var chanFileInfo = new InternalChannelFileSystemInfo(this._configurationResolver.Configuration, this._userConfiguration.ImportName)
        {
            DestinationWebUrl = isPrivateChannel ? result.WebUrl : this._tempTeamsSiteUrl
        };

        chanFileInfo.UserId = this._userConfiguration.ImportName;
        chanFileInfo.Id = channelId;
        chanFileInfo.IsPrivate = isPrivateChannel;

        // A false result means an entry for this channel already exists. It is logged and
        // processing continues.
        if (!chanFileInfoService.AddUpdateChannel(chanFileInfo))
        {
            _logger.Debug("Channel Id '{0}' [{1}] already exists for Stage.", channel.Id, channel.DisplayName);
        }

        // Keyed by the channelId argument rather than channel.Id.
        this._channelCache[channelId] = O365GroupHelper.GetSafePrivateSiteUrl(isPrivateChannel ? result.WebUrl : this._tempTeamsSiteUrl);

        _logger.Debug("Processing Channel ({0}).", channel.DisplayName);
        return true;
    }

    private Microsoft.Graph.Models.DriveItem GetChannelFileSystemInfo(
        Guid groupId, 
        string channelId, 
        string channelDisplayName)
    {
        Microsoft.Graph.Models.DriveItem result;
        Microsoft.Graph.Models.Channel channel;            

        // Reads a channel's drive item under the default retry policy. The General channel is
        // looked up and its drive read first, and only the target channel's result is returned. An
        // ItemNotFound error gives null; any other error is logged and rethrown.
        var retryExecuter = RetryHelper.GetDefault();
        try
        {
            channel = null;
            result = null;

            retryExecuter.Execute(() => { channel = this._graphServiceReader.GetChannelByName(groupId.ToString(), SharePointConstants.GeneralChannelName); }, "Channel_GetChannelByName", false, false);

            retryExecuter.Execute(() =>
            {
                this._graphServiceReader.GetChannelFileSystemInfo(groupId, channel.Id);
                result = this._graphServiceReader.GetChannelFileSystemInfo(groupId, channelId);
            }, "Channel_GetChannelFileSystemInfo->" + channelDisplayName, false, false);

            return result;
        }
        catch (Exception err)
        {
            _logger.Error(err, "Channel could not be accessed for attempt {0}", channelDisplayName, err.Message);

            if (err.Message.Contains("ItemNotFound"))
            {
                return null;
            }

            throw;
        }
    }

    /// <summary>
    ///     Gives SharePoint Online some time to process any new public groups.
    /// </summary>
    private void ValidateTeamProvisioningAsync(Guid groupId)
    {
        // Polls once a minute until both the group drive and its conversations respond, or until
        // Office365GroupTimeoutCheck milliseconds have passed. Each resource stays marked as found
        // once seen. The timeout is checked only at the top of the loop: with 300000 ms, polls run
        // at about 0, 1, 2, 3 and 4 minutes, and the method throws after about 5.
        var hasConversations = false;
        var hasDrive = false;

        var timer = new Stopwatch();
        timer.Start();

        this._statistics.UpdateStatus(SharePointConstants.GroupProvisioningCheck, MigrationState.InProgress);

        while (timer.Elapsed
               < TimeSpan.FromMilliseconds(
                   this._configurationResolver.Configuration.Office365GroupTimeoutCheck))
        {
            // NotFound is passed in the status list given to the call, and a null result means the
            // drive is not there yet.
            var result = this._graphServiceReader.GetGroupDrive(groupId, new List<HttpStatusCode> { HttpStatusCode.NotFound });
            if (result != null)
            {
                hasDrive = true;
                _logger.Debug(GraphErrorMessages.GroupDocumentLibraryExistsMessage);
            }

            var queryResultsconversations =
                this._graphServiceReader.GetGroupConversations(groupId, 1, new List<HttpStatusCode> { HttpStatusCode.NotFound });

            if (queryResultsconversations != null)
            {
                hasConversations = true;
                _logger.Debug(GraphErrorMessages.GroupConversationsExistsMessage);
            }

            if (hasConversations && hasDrive)
            {
                break;
            }

            // Waits one minute between polls.
            System.Threading.Thread.CurrentThread.Join(60000);
        }

        timer.Stop();

        // Still not provisioned, then allow to fail after timeout.
        if (hasConversations && hasDrive)
        {
            return;
        }

        // Names the missing resource. Drive missing with conversations present gives 'SharePoint
        // Site'. Conversations missing with drive present gives 'Exchange Conversations'. Both
        // missing gives 'the SharePoint Site'.
        var message = !hasDrive ?
            "the SharePoint Site" :
            "Exchange Conversations";
        var notProvisioned = !hasConversations
                                 ? message
                                 : "SharePoint Site";

        throw new MicrosoftGroupTeamException("Timeout encountered waiting for " + notProvisioned
                                                          + " team resource to initiate.");
    }
    
    private void ProcessOffice365TeamPropertiesAsync(InternalO365Group o365Group)
    {   
        try
        {
            // Applies the source team's settings to the destination team with a single UpdateTeam
            // call. A group without Team data is skipped, and any failure is logged, not thrown.
            if (o365Group?.Team == null)
            {
                return;
            }

            //only making one call to the target api.
            Microsoft.Graph.Models.Team newSettings = new Microsoft.Graph.Models.Team()
            {
                DisplayName = o365Group.Team.DisplayName,
                Description = o365Group.Team.Description
            };

            // Each settings block is copied only when the source has it, so absent blocks are left
            // out of the request.
            if (o365Group.Team.GuestSettings != null)
            {
                newSettings.GuestSettings =
                    new Microsoft.Graph.Models.TeamGuestSettings
                    {
                        AllowCreateUpdateChannels = o365Group.Team.GuestSettings.AllowCreateUpdateChannels,
                        AllowDeleteChannels = o365Group.Team.GuestSettings.AllowDeleteChannels
                    };
            }

            if (o365Group.Team.MemberSettings != null)
            {
                newSettings.MemberSettings =
                    new Microsoft.Graph.Models.TeamMemberSettings
                    {
                        AllowAddRemoveApps = o365Group.Team.MemberSettings.AllowAddRemoveApps,
                        AllowCreateUpdateChannels = o365Group.Team.MemberSettings.AllowCreateUpdateChannels,
                        AllowCreateUpdateRemoveConnectors =
                            o365Group.Team.MemberSettings
                                .AllowCreateUpdateRemoveConnectors,
                        AllowCreateUpdateRemoveTabs = o365Group.Team.MemberSettings.AllowCreateUpdateRemoveTabs,
                        AllowDeleteChannels = o365Group.Team.MemberSettings.AllowDeleteChannels
                    };
            }

            if (o365Group.Team.MessagingSettings != null)
            {
                newSettings.MessagingSettings =
                    new Microsoft.Graph.Models.TeamMessagingSettings
                    {
                        AllowChannelMentions =
                            o365Group
                                .Team.MessagingSettings
                                .AllowChannelMentions,
                        AllowOwnerDeleteMessages =
                            o365Group
                                .Team.MessagingSettings
                                .AllowOwnerDeleteMessages,
                        AllowTeamMentions = o365Group.Team.MessagingSettings.AllowTeamMentions,
                        AllowUserDeleteMessages = o365Group.Team.MessagingSettings.AllowUserDeleteMessages,
                        AllowUserEditMessages = o365Group.Team.MessagingSettings.AllowUserEditMessages
                    };
            }

            if (o365Group.Team.FunSettings != null)
            {
                // When the rating text does not parse, parsedRating keeps the enum's default value
                // and is still sent.
                if (Enum.TryParse<Microsoft.Graph.Models.GiphyRatingType>(o365Group.Team.FunSettings.GiphyContentRating, out Microsoft.Graph.Models.GiphyRatingType parsedRating)
                    && parsedRating == Microsoft.Graph.Models.GiphyRatingType.UnknownFutureValue)
                {
                    // An unknown rating cannot be sent to the graph API, so it is set to "Moderate".
                    _logger.Warn("Giphy rating '{0}' is no longer allowed by the graph API, overridden to Moderate.", parsedRating);
                    parsedRating = Microsoft.Graph.Models.GiphyRatingType.Moderate;
                }

                newSettings.FunSettings =
                    new Microsoft.Graph.Models.TeamFunSettings
                    {
                        AllowCustomMemes = o365Group.Team.FunSettings.AllowCustomMemes,
                        AllowGiphy = o365Group.Team.FunSettings.AllowGiphy,
                        AllowStickersAndMemes = o365Group.Team.FunSettings.AllowStickersAndMemes,
                        GiphyContentRating = parsedRating
                    };
            }

            // Update team with settings
            this._graphServiceWriter.UpdateTeam(o365Group.GroupId, newSettings);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, StringTable.GetString(-1728276185), ex.Message);
        }
    }

    private void InitialiseUsersCallback(int count, bool isUser)
    {
        // Same status text as InitialiseGroupCallBack, but a null statistics object is tolerated.
        this._statistics?.UpdateStatus(
            string.Format(
                LanguageResource.GetLanguageResource("EntityMessage"),
                isUser
                    ? LanguageResource.GetLanguageResource("D4OHelperUsers")
                    : LanguageResource.GetLanguageResource("GroupLabel"),
                count),
            MigrationState.InProgress);
    }

    private List<UploadedDocument> ProcessChatMessages(
        IOneDriveImporter oneDriveImporter,
        Guid groupIdentifier,
        string channelDisplayName,
        string channelDisplayUserName,
        List<string> chatMessageIds,
        SharePointDocumentLibrary sharePointLibrary)
    {
        // Turns a channel's stored messages into one conversation document and exports it to the
        // local document store. Then the OneDrive importer uploads the channel's documents. A null
        // or empty id list does nothing, and any error is logged and yields an empty list.
        var documents = new List<UploadedDocument>();
        if (chatMessageIds != null && chatMessageIds.Count > 0)
        {
            try
            {
                // The feature result for this channel is saved only when a file was produced.
                var featureResult =
                ItemExporterBase.GetItemResultExport(
                    this._configurationResolver.Configuration,
                    channelDisplayName,
                    this._userConfiguration.ImportName,
                    MessageType.OfficeGroupConversation);

                var exporter =
                    new DocumentItemExporter(
                        this._configurationResolver.Configuration,
                        this._userConfiguration,
                        channelDisplayName,
                        MessageType.OfficeGroupConversation);

                try
                {
                    var summary =
                        mireza.Migration.Core.Office365ConversationBuilder.CreateConversationDocument(
                            this._configurationResolver.Configuration,
                            this._currentUser,
                            channelDisplayName,
                            channelDisplayUserName,
                            null,
                            null,
                            sharePointLibrary);

                    // The file body is built from the listed message ids. Null means there is no
                    // content, and the export is skipped.
                    var fileContent = mireza.Migration.Core.Office365ConversationBuilder.CreateFile(
                        this._configurationResolver.Configuration,
                        this._statistics,
                        channelDisplayName,
                        channelDisplayUserName,
                        chatMessageIds,
                        this._currentUser);

                    if (fileContent != null)
                    {
                        summary.FileSize = fileContent.Length;
                        summary.FileBytes = fileContent;
                        exporter.ProcessInternalDocument(this._statistics, summary, this._userConfiguration);

                        featureResult.Save(true, true);
                    }
                }
                finally
                {
                    // The exporter is disposed even when document creation throws.
                    exporter?.Dispose();
                }

                // The upload runs even when no file was produced in this call, and the documents
                // it returns feed the channel summary.
                documents = oneDriveImporter.ProcessChannelMessages(
                    this._statistics,
                    channelDisplayName);
            }
            catch (Exception e)
            {
                _logger.Error(
                    e,
                    LanguageResource.GetLanguageResource("Office365GroupChatMessageError"),
                    groupIdentifier,
                    channelDisplayName,
                    channelDisplayUserName);
            }
        }

        return documents;
    }

    private void ProcessGroupMembers(InternalO365Group group)
    {
        // Adds source members to the destination group and skips those already there. For an
        // existing group, the current owners and members are read first. Outside direct migration,
        // pending admin cleanups also count as present. Each member is resolved and added, and its
        // outcome (200 added, 201 existing, 500 failed) goes into one bulk store.
        var groupCleanupMembers = new List<InternalSystemGroupMember>();
        bool hasMembers = group.Members != null && group.Members.Count > 0;

        // Only a group that already exists, or was migrated before, has members to compare
        // against.
        if (this._groupExistsInDestination || this._groupIdExistsInMigrationHistory)
        {
            _logger.Debug(StringTable.GetString(-1728275714));

            if (hasMembers)
            {
                _logger.Debug(StringTable.GetString(-1728275839));
                groupCleanupMembers = this._graphServiceReader.GetGroupOwnerMembers(group.GroupId);
                _logger.Debug(StringTable.GetString(-1728275794), groupCleanupMembers.Count);
            }
        }

        // With no source members nothing is recorded.
        if (!hasMembers)
        {
            return;
        }

        _logger.Debug("Found [{0}], Members of Group [{1}]", group.Name, group.Members.Count);

        // We have all our updated/new content that does not exist in group
        this._statistics.UpdateStatus(
            LanguageResource.GetLanguageResource("OnedriveProvisioning_Cleaning"),
            MigrationState.InProgress);

        List<BatchResult> batchResults = new List<BatchResult>();
        bool hasAdminToBeRemained = false;
        // The admin bookkeeping below is skipped in direct migration.
        if (!this._configurationResolver.Configuration.TeamsDirectMigration)
        {
            //check the current users state...
            hasAdminToBeRemained = DoesGroupHaveAdministratorRights(groupCleanupMembers);

            // When the admin is not yet an owner and not already queued, the admin is queued for
            // later owner removal. PermissionsToRemove is static, so the queue is shared by every
            // importer in the process.
            if (this._graphServiceReader.AllUsers.TryGetValue(this._configurationResolver.AdminUserName, out UserGroupDetailed adminUser))
            {
                if (!hasAdminToBeRemained && !O365GroupHelper.PermissionsToRemove.Any(p => p.Email.Equals(this._configurationResolver.AdminUserName, StringComparison.OrdinalIgnoreCase) && p.PermissionsAdded.Contains(SharePointConstants.ExchangeGroupMemberOwner)))
                {
                    O365GroupHelper.PermissionsToRemove.Add(new GroupCleanup()
                    {
                        Email = this._configurationResolver.AdminUserName,
                        GroupId = group.GroupId,
                        ActiveDirectoryUserId = adminUser.UniqueId,
                        IsExport = false,
                        PermissionsAdded = new List<string>() { SharePointConstants.ExchangeGroupMemberOwner }
                    });
                }
            }

            // Every queued import-side permission is treated as already present, so those accounts
            // are not added again by the loop below.
            if (O365GroupHelper.PermissionsToRemove.Count > 0)
            {
                foreach (var permToAdd in O365GroupHelper.PermissionsToRemove.Where(p => !p.IsExport))
                {
                    foreach (var memType in permToAdd.PermissionsAdded)
                    {
                        groupCleanupMembers.Add(new InternalSystemGroupMember()
                        {
                            MemberId = permToAdd.Email,
                            GroupId = group.GroupId.ToString(),
                            MemberType = memType
                        });
                    }
                }
            }
        }

        foreach (var groupMember in group.Members)
        {
            if (Controller.Stop)
            {
                throw new MicrosoftGroupTeamException(LanguageResource.GetLanguageResource("INFOStopCommandReceived"));
            }

            var memberIdOriginal = groupMember.MemberId;
            var memberId = memberIdOriginal;

            // The member id is rewritten by secondary-domain replacement before lookup and before
            // the item id is built, so results are keyed by the mapped address.
            DomainReplacer.ReplaceDomainAddreses(ref memberId, mireza.Migration.Core.DomainReplacementType.SecondaryDomains, this._configurationResolver.Configuration);

            _logger.Debug(
                StringTable.GetString(-1728275469),
                LanguageResource.GetLanguageResource("ManagedMigration_ExportedImport"),
                groupMember.MemberId,
                memberId);

            // The item id combines the group id, mapped member id, type and status. The same
            // function applied to the existing members gives the ids to compare against, ignoring
            // case.
            var id = GroupHelper.GetGroupMemberItemId(group.GroupId.ToString(), memberId, groupMember.MemberType, groupMember.MemberStatus, true);

            if (!groupCleanupMembers.Any(m => GroupHelper.GetGroupMemberItemId(group.GroupId.ToString(), m.MemberId, m.MemberType, m.MemberStatus, true).Equals(id, StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    _logger.Debug(" ManagedMigration_Creating --> {0} {1}", memberId, groupMember.MemberType);
                    UserGroupDetailed user = null;
                    
                    // Looks the user up by cache key first, then by user principal name ignoring
                    // case.
                    if (!string.IsNullOrEmpty(memberId))
                    {
                        //preferred
                        if (this._graphServiceReader.AllUsers.ContainsKey(memberId))
                        {
                            user = this._graphServiceReader.AllUsers[memberId];
                        }
                        else
                        {
                            //fallback
                            user = this._graphServiceReader.AllUsers.Values.FirstOrDefault(u => u.UserPrincipalName?.Equals(memberId, StringComparison.OrdinalIgnoreCase) ?? false);
                        }
                    }

                    if (user != null)
                    {
                        _logger.Debug(" ManagedMigration_Found --> {0}", memberId);
                        _logger.Debug(" ManagedMigration_Found --> {0} {1}", memberId, user.UniqueId);

                        // A user without a unique id is neither added nor recorded.
                        if (!string.IsNullOrEmpty(user.UniqueId))
                        {
                            // Member adds a member, while Owner or SubscribedBy adds an owner. For
                            // the admin when already an owner, continue also skips the result
                            // record and the CheckRemoveAdmin call.
                            if (SharePointConstants.ExchangeGroupMemberMember.Equals(groupMember.MemberType, StringComparison.OrdinalIgnoreCase))
                            {
                                this._graphServiceWriter.AddGroupMember(group.GroupId, user.UniqueId);
                            }
                            else if (SharePointConstants.ExchangeGroupMemberOwner.Equals(groupMember.MemberType, StringComparison.OrdinalIgnoreCase) || SharePointConstants.ExchangeGroupMemberSubscribedBy.Equals(groupMember.MemberType, StringComparison.OrdinalIgnoreCase))
                            {
                                //Skip if the admin user is already an owner of the group
                                if (this._configurationResolver.AdminUserName.Equals(user.Email, StringComparison.OrdinalIgnoreCase) && hasAdminToBeRemained) continue;
                                this._graphServiceWriter.AddGroupOwner(group.GroupId, user.UniqueId);
                            }

                            _logger.Debug(" ManagedMigration_Added --> {0}", memberId);
                            batchResults.Add(new BatchResult(id, 200, "Import Successful"));
                        }
                    }
                    else
                    {
                        // An unresolved member is recorded as 500, with a reason that depends on
                        // whether the mapped id is empty.
                        _logger.Warn(LanguageResource.GetLanguageResource("Office365GroupUnableGroupMember"), groupMember);
                        batchResults.Add(new BatchResult(
                            id,
                            500,
                            LanguageResource.GetLanguageResource("SPOCreateFolderWarning"),
                            string.IsNullOrEmpty(memberId)
                                ? StringTable.GetString(-1728276462)
                                : StringTable.GetString(-1728276371) + memberId));
                    }
                }
                catch (Exception err)
                {
                    _logger.Error(err, StringTable.GetString(-1728276419));
                    batchResults.Add(new BatchResult(id, 500, LanguageResource.GetLanguageResource("SPOCreateFolderWarning"), err.Message));
                }
            }
            else
            {
                _logger.Debug(" ManagedMigration_AlreadyExist --> {0}", memberId);
                // A member already in the group is recorded as existing (201).
                batchResults.Add(new BatchResult(id, 201, LanguageResource.GetLanguageResource("KeywordExists"), StringTable.GetString(-1728275993)));
            }
            //Update if the Current Authenticated user (admin) needs to be retained or changed
             O365GroupHelper.CheckRemoveAdmin(false, group.GroupId, groupCleanupMembers);
        }

        // An empty batch writes nothing.
        if (batchResults.Count <= 0) return;

        // Add the batch members...
        for (int index = batchResults.Count - 1; index >= 0; index--)
        {
            // Walking backwards lets RemoveAt drop already reported ids without shifting entries
            // not yet visited.
            BatchResult batchResult = batchResults[index];
            // The cache spans calls, so a member recorded once is not reported again when members
            // are processed a second time.
            if (this._groupMembersCache.Contains(batchResult.Id))
            {
                batchResults.RemoveAt(index);
                continue;
            }

            this._groupMembersCache.Add(batchResult.Id);
        }

        // Store in bulk
        ItemResultsHelper.ProcessResults(
            this._configurationResolver.Configuration,
            null,
            this._statistics,
            batchResults.ToArray(),
            MessageType.GroupMember,
            null,
            this._currentUser,
            false,
            false,
            true);
    }

    private bool DoesGroupHaveAdministratorRights(List<InternalSystemGroupMember> list)
    {
        // True when the list holds the admin user name, ignoring case, with the Owner member type,
        // compared case-sensitively. A null list gives false.
        if (list == null)
        {
            return false;
        }

        return list.Any(cleanupMember => cleanupMember != null
                                         && !string.IsNullOrEmpty(cleanupMember?.MemberId)
                                         && cleanupMember.MemberId.Equals(this._configurationResolver.AdminUserName, StringComparison.OrdinalIgnoreCase)
                                         && SharePointConstants.ExchangeGroupMemberOwner.Equals(cleanupMember.MemberType));
    }

    private void ReadTeamsMetaDataCache(string chatMessageExportTargetId)
    {
        try
        {
            // Replaces the current channel's metadata snapshot with the entries of the given list.
            // A read failure is logged and rethrown, which ends that channel's migration in
            // MigrateChatMessages.
            if (this._currentTeamMetadataItems != null && CollectionChecks.HasItems(this._currentTeamMetadataItems))
            {
                this._currentTeamMetadataItems.Clear();
            }
            
            this._currentTeamMetadataItems = this._tempTeamMetadataManager.GetMetadataItems(chatMessageExportTargetId);
        }
        catch (Exception e)
        {
            _logger.Error(e, LanguageResource.GetLanguageResource("D4OCacheIndexRetryFails"));

            throw;
        }
    }

    private bool CheckMetadataExistenceForChatMessage(string sourceId)
    {
        // Only Message-type entries count, matched by source id ignoring case.
        return this._currentTeamMetadataItems.Any(t => t.TeamMetadataItemType == TeamMetadataItemType.Message && string.Equals(t.TeamMetadataSourceId, sourceId, StringComparison.InvariantCultureIgnoreCase));
    }

    private void AddToMetadataItems(string sourceId, string destinationId)
    {
        // Queues a Message-type pair in _teamMetadataItems; nothing is written until
        // MigrateChatMessages flushes the batch.
        this._teamMetadataItems.Add(new TeamMetadataEntry()
                              {
                                  TeamMetadataSourceId = sourceId,
                                  TeamMetadataDestinationId = destinationId,
                                  TeamMetadataItemType = TeamMetadataItemType.Message,
                              });
    }
}
