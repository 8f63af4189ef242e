/*
 * Exports one Office 365 group, read through Microsoft Graph, as migration item results, and then
 * hands the group to an import monitor. ProcessGroup stores the statistics, user configuration and
 * monitor in fields, and ProcessGroups then drives the whole run. It warms the user cache, loads
 * the group by its export name and, for a plain group, records the group and its members. It also
 * stores the group's SharePoint URL, processes channels when the export object is a team, and
 * calls the monitor only for groups that are neither teams nor document exports. The group id, the
 * SharePoint URL and a bootstrap flag are kept on the instance and shared by the channel and
 * member steps that run later.
 */
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.Groups;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using static mireza.Migration.SharePoint.Common.UserDirectoryMigrationHelper;
using static System.Globalization.CultureInfo;
using mireza.Common.DI;
using Channel = mireza.Migration.Core.Channel;
using UserType = mireza.Migration.Core.UserType;

namespace mireza.Migration.SharePoint.O365Group
{
    public class O365GroupExporterHelper : BaseGroupExporterHelper, IO365GroupsExporterHelper
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(O365GroupExporterHelper));
        /// <summary>
        /// The reader and the writer come from one factory and are built from separate resolvers
        /// over the same base configuration. The reader also holds the user cache that
        /// ProcessGroups fills and ProcessTeam reads.
        /// </summary>
        private readonly IGraphServiceReader GraphServiceReader;
        private readonly IGraphServiceWriter GraphServiceWriter;
        /// <summary>
        /// Holds Guid.Empty until ProcessGroups has loaded a group. ProcessTeam then uses it for
        /// private-channel member calls.
        /// </summary>
        private Guid _groupId;
        /// <summary>
        /// This field and the next two are assigned only by ProcessGroup. Before that call they are
        /// null, so the processing methods must not run earlier.
        /// </summary>
        private IImportMonitor _importMonitor;
        private UserConfiguration _userConfiguration;
        private UserStatistics _userStatistics;
        /// <summary>
        /// Set to true after a Teams-to-Spaces group in initialize mode has been handed to the
        /// monitor. It is an instance field, so a later ProcessGroup call on the same object sees
        /// it. In combined initialize-and-finalize mode, ProcessTeam uses it to choose between
        /// recording channel results and recording channel-member results.
        /// </summary>
        private bool _wasAlreadyBootstrapped;
        /// <summary>
        /// Holds the group's SharePoint URL, set in ProcessGroups. ProcessChannel uses it as the
        /// source URL of standard channels.
        /// </summary>
        private string _unifiedGroupMicrosoftTeamUrl;

        public O365GroupExporterHelper(Configuration configuration) : base(configuration)
        {
            var graphServiceFactory = new GraphServiceFactory();
            GraphServiceReader = graphServiceFactory.CreateServiceReader(new ConfigurationResolver(_configuration, true));
            GraphServiceWriter = graphServiceFactory.CreateServiceWriter(new ConfigurationResolver(_configuration, true));
        }

        public Guid GroupId
        {
            get
            {
                return _groupId;
            }

        }

        public string UnifiedGroupMicrosoftTeamUrl
        {
            get
            {
                return _unifiedGroupMicrosoftTeamUrl;
            }
        }

        private void SetUnifiedGroupMicrosoftTeamUrl(string value)
        {
            _unifiedGroupMicrosoftTeamUrl = value;
        }

        /// <summary>
        /// Looks the group up by the given string as an email address. Any exception is logged and
        /// rethrown with its original stack.
        /// </summary>
        public override InternalSystemGroup GetGroup(string groupName)
        {
            try
            {
                return GraphServiceReader.GetInternalGroupByEmail(groupName);
            }
            catch (Exception e)
            {
                Log.Error(e, $"Error trying to get group '{groupName}'");
                throw;
            }
        }

        /// <summary>
        /// Returns the reader's sequence as it is. A failure is logged and rethrown.
        /// </summary>
        public override IEnumerable<InternalSystemGroup> GetGroups()
        {
            try
            {
                return GraphServiceReader.GetGroups();
            }
            catch (Exception e)
            {
                Log.Error(e, "GetGroups");
                throw;
            }
        }

        /// <summary>
        /// importMonitor is checked first, then userConfiguration, then userStatistics. A null
        /// argument throws before any later field is assigned. All three fields are set before
        /// ProcessGroups reads them.
        /// </summary>
        public void ProcessGroup(UserStatistics userStatistics, UserConfiguration userConfiguration, IImportMonitor importMonitor)
        {
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
            _userStatistics = userStatistics ?? throw new ArgumentNullException(nameof(userStatistics));

            ProcessGroups();
        }

        /// <summary>
        /// Reads the group and passes it to the validity check. The check's result is not used
        /// here, so only exceptions it throws reach the caller.
        /// </summary>
        public void TestConnectionGetGroupDetails(string groupName)
        {
            var internalSystemGroup = GraphServiceReader.GetInternalGroupByEmail(groupName);
            O365GroupHelper.IsValidGroup(internalSystemGroup, groupName);
        }

        /// <summary>
        /// Builds the member list for the target platform and then normalizes each entry in place.
        /// For each entry it rewrites the domain, adjusts the member type, builds an item id and
        /// records an export or already-migrated result. The mutated members are returned for
        /// group.Members.
        /// </summary>
        private List<InternalSystemGroupMember> ImportGroupMembers(Guid groupId)
        {
            InternalSystemGroupMember member = null;
            List<InternalSystemGroupMember> members = new List<InternalSystemGroupMember>();
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                // Owners are read before members because the member list is filtered against them.
                var groupOwners = GraphServiceReader.GetGroupsOwners(groupId);

                var groupMembers = GraphServiceReader.GetGroupMembers(groupId);

                if (groupMembers != null)
                {
                    // Owners are removed from the member list by MemberId so that a user who is
                    // both owner and member appears once; the owners are then appended below. A
                    // null owner list keeps every member.
                    groupMembers = groupMembers.Where(m => groupOwners == null || !groupOwners.Any(o => o.MemberId == m.MemberId)).ToList();
                    // With members A and B and owners B and C, the filter keeps A. The owners are
                    // appended afterwards, which gives A, B, C, with B taken from the owner list.
                    members.AddRange(groupMembers);
                }
                else
                {
                    Log.Debug("GetGroupMembers - no results for groupId {0}", groupId);
                }
                if (groupOwners != null)
                {
                    members.AddRange(groupOwners);
                }
                else
                {
                    Log.Debug("GetGroupMembers - no results for groupOwners for groupId {0}", groupId);
                }
            }
            else
            {
                // For other target platforms a single call returns owners and members together. No
                // de-duplication is done on this path.
                var groupOwners = GraphServiceReader.GetGroupOwnerMembers(groupId);
                if (groupOwners != null)
                {
                    members.AddRange(groupOwners);
                }
                else
                {
                    Log.Debug("GetGroupMembers - no results for groupOwners for groupId {0}", groupId);
                }
            }

            for (int i = 0; i < members.Count; i++)
            {
                member = members[i];

                var replacedMemberId = member.MemberId;
                // The replacement works on a local copy passed by ref, so the result has to be
                // written back to MemberId.
                DomainReplacer.ReplaceDomainAddreses(ref replacedMemberId, DomainReplacementType.All, _configuration, null);
                member.MemberId = replacedMemberId;

                // Exchange and Drive API accepts only upper-cased types
                if (_configuration.MigrationPlatformImport != MigrationPlatformImport.Slack)
                {
                    // A machine member becomes "service" here and then "SERVICE" after
                    // upper-casing below.
                    if (WorkspaceConstants.GroupMemberType_Machine.Equals(member.MemberType))
                    {
                        member.MemberType = "service"; // else OAuthException was received - (Group member type is invalid.
                    }
                    // ToUpper uses the current culture. Slack imports keep the member type as the
                    // source gave it.
                    member.MemberType = member.MemberType.ToUpper();
                }

                // The item id is built after the domain and type have been normalized, so history
                // lookups use those normalized values.
                var itemId = GroupHelper.GetGroupMemberItemId(groupId.ToString(), member.MemberId, member.MemberType, member.MemberStatus);

                // The stop flag is checked for each member. Results already recorded for earlier
                // members stay in place when the exception aborts the loop.
                if (Controller.Stop)
                {
                    throw new SharePointExporterException("Function aborted.");
                }

                // Teams-to-Spaces imports record no per-member result. The member is still
                // normalized and returned.
                if (!_configuration.IsTeamsToSpacesImport())
                {
                    try
                    {
                        // A member found in history is saved as already migrated. Otherwise the
                        // serialized member is saved with status 200.
                        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userConfiguration.ImportName, itemId))
                        {
                            ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, itemId, _userConfiguration.ImportName, MessageType.GroupMember, true);
                            Log.Trace("Already migrated Member {0} Group (Id:{1})", member.MemberId, groupId);
                        }
                        else
                        {
                            ItemResult.SaveGroupMemberExportResult(_configuration, _userStatistics, itemId, _userConfiguration.ImportName, JsonConvert.SerializeObject(member), null, 200);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Error trying to Get ItemResult.");
                        ItemResult.SaveGroupMemberExportResult(_configuration, _userStatistics, itemId, _userConfiguration.ImportName, JsonConvert.SerializeObject(member), e, 500);
                    }
                }
            }
            return members;
        }

        /// <summary>
        /// Collects the group's channels, records a result for each and attaches them to a team
        /// object. The second argument is the caller's isTeam flag, not its createMissing flag. A
        /// null group throws before any Graph call is made.
        /// </summary>
        private void ProcessTeam(InternalO365Group @group,
            bool createMissing)
        {
            if (@group == null)
            {
                Log.Warn("Unified Group is null in ImportGroup: {0}", _userConfiguration.ExportName);
                throw new SharePointExporterException("Unified Group is null in ImportGroup: " + _userConfiguration.ExportName);
            }
            _userStatistics.UpdateStatus("Trying to import Channels for Unified Group.");

            var channels = new List<Channel>();
            var teamsChannels = GraphServiceReader.GetChannels(@group.GroupId);

            // True for a Slack target whose object type is MicrosoftTeam, or for any
            // Teams-to-Spaces import. It controls both the per-channel success results and the
            // per-channel error results.
            var addSpacesMemberships = (_configuration.MigrationPlatformImport == MigrationPlatformImport.Slack
                && _userConfiguration.ObjectType == UserType.MicrosoftTeam)
                || _configuration.IsTeamsToSpacesImport();

            foreach (var channel in teamsChannels)
            {
                try
                {
                    // Channels whose type matches the private-channel constant, compared
                    // case-insensitively, are skipped before any other check.
                    if (string.Equals(channel.MembershipType, WorkspaceConstants.Teams_PrivateChannel, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Warn("ChannelId={0}, ChannelDisplayName={1}, ChannelType={2} Is Private Channel. Skipping...", channel.Id, channel.DisplayName, channel.MembershipType);
                        continue;
                    }

                    Log.Debug("ChannelId={0}, ChannelDisplayName={1}, ChannelType={2}", channel.Id, channel.DisplayName, channel.MembershipType);

                    // For channels that pass the skip above, the helper decides whether the
                    // channel counts as private in the rest of this loop.
                    var isPrivate = O365GroupHelper.IsSharedOrPrivateChannel(channel.MembershipType);

                    // Direct Teams migration leaves such channels out entirely.
                    if (isPrivate && _configuration.TeamsDirectMigration)
                    {
                        Log.Debug("Omiting Private Channel {0} {1} from export; Teams Direct Migration...", channel.DisplayName, channel.Id, channel.MembershipType);
                        continue;
                    }

                    // These channels are kept only for Slack or Teams-to-Spaces targets. Every
                    // other target skips them with a warning.
                    if (isPrivate
                        && _configuration.MigrationPlatformImport != MigrationPlatformImport.Slack
                        && !_configuration.IsTeamsToSpacesImport())
                    {
                        Log.Warn("Private Channel {0} {1} will be skipped from export. To import as a Private Channel use Slack", channel.Id, channel.DisplayName);
                        continue;
                    }

                    if (isPrivate)
                    {
                        // Resolves the export admin against the user cache that ProcessGroups
                        // filled. The admin is then added to the channel before its members are
                        // read.
                        var groupAdmins = O365GroupHelper.ConvertAdminToMemberId(_configuration.ExchangeWsAdminNameExport,
                            new List<string> { _configuration.ExchangeWsAdminNameExport },
                            GraphServiceReader.AllUsers);

                        if (groupAdmins != null && CollectionChecks.HasItems(groupAdmins))
                        {
                            // Uses the _groupId field, which ProcessGroups set to the same group's
                            // id before calling this method.
                            groupAdmins.ForEach(mb => GraphServiceWriter.UpdateChannelMember(_groupId, channel.Id, mb));
                        }

                        // Get all visible members.
                        var members = GraphServiceReader.GetChannelMembers(this._groupId, channel.Id);
                        if (members != null)
                        {
                            // Clean up IDs
                            var members2 = new List<ChannelMember>();
                            // Members without an email are dropped. The remaining emails are
                            // domain-replaced so that they can later be matched against group
                            // MemberIds. When the read returns null, ChannelMembers is left as it
                            // was.
                            foreach (var member in members.Where(m => !string.IsNullOrEmpty(m.Email)))
                            {
                                var replacedMemberId = member.Email;
                                DomainReplacer.ReplaceDomainAddreses(ref replacedMemberId, DomainReplacementType.All, _configuration, null);
                                member.Email = replacedMemberId;
                                members2.Add(member);
                            }

                            channel.ChannelMembers = members2;
                        }
                        else
                        {
                            Log.Debug("GetChannelMembers returned no results for groupId={0}, channelId={1}, channel.DisplayName={2}", _groupId, channel.Id, channel.DisplayName);
                        }
                    }

                    // The private flag is passed as ProcessChannel's third argument. A false
                    // result can only come from a private channel whose drive info is missing.
                    var success = ProcessChannel(@group, channel, isPrivate);

                    // The channel is added before the success check, so a failed channel still
                    // ends up in the team's list. The exception thrown below is caught by this
                    // loop's own catch, and processing continues with the next channel.
                    channels.Add(channel);

                    if (!success)
                    {
                        throw new MicrosoftGroupTeamException("Failed to Process Channel " + channel.DisplayName + ". Aborting...");
                    }

                    // In combined initialize-and-finalize mode, the channel result is written only
                    // before bootstrapping. In any other mode it is always written.
                    if (addSpacesMemberships)
                    {
                        if (_configuration.GoogleSpacesInitializeImportModeMigration && _configuration.GoogleSpacesFinalizeImportModeMigration)
                        {
                            if (!_wasAlreadyBootstrapped)
                            {
                                ItemResult.SaveOtherExportResult(_configuration, _userStatistics, channel.Id,
                                _userConfiguration.ImportName, "Processed Channel " + channel.DisplayName,
                                null, 200);
                            }
                        }
                        else
                        {
                            ItemResult.SaveOtherExportResult(_configuration, _userStatistics, channel.Id,
                                _userConfiguration.ImportName, "Processed Channel " + channel.DisplayName,
                                null, 200);
                        }
                    }

                    // Member results are written in combined mode only after bootstrapping, and
                    // always in finalize-only mode. Initialize-only mode, or no Spaces mode at
                    // all, writes none.
                    if (_configuration.GoogleSpacesInitializeImportModeMigration && _configuration.GoogleSpacesFinalizeImportModeMigration)
                    {
                        if (_wasAlreadyBootstrapped)
                        {
                            AddProcessChannelMember(@group, channel);
                        }
                    }
                    else if (_configuration.GoogleSpacesFinalizeImportModeMigration)
                    {
                        AddProcessChannelMember(@group, channel);
                    }
                }
                catch (Exception e)
                {
                    // Any channel failure, including the abort thrown above, is logged as a
                    // warning. An error result is saved only when Spaces memberships apply.
                    Log.Warn(e, "Channel {0} Message {1}.", e.Message);
                    if (addSpacesMemberships)
                    {
                        ItemResult.SaveOtherExportResult(_configuration, _userStatistics, channel.Id,
                            _userConfiguration.ImportName, "ERROR Processing Channel " + e.Message,
                            e, 500);
                    }
                }
            }

            Core.Team team;
            // When the flag is false, the team settings are read from Graph and the result, which
            // may be null, is stored on the group. In the other branch a new Team receives the
            // channels but is not stored on the group.
            if (!createMissing)
            {
                var teamsTeam = GraphServiceReader.GetTeam(@group.GroupId, null);
                team = GetTeamConfiguration(@group, teamsTeam);
                @group.Team = team;
            }
            else
            {
                team = new Core.Team();
            }
            // GetTeamConfiguration returns null when Graph has no team, and in that case no
            // channels are attached.
            if (team != null)
            {
                // Copies the list, so channels added later are not shared with the team.
                team.Channels = new List<Channel>(channels);
            }
        }

        /// <summary>
        /// Writes one member result per group member for this channel. A channel with no listed
        /// members gets every group member. Otherwise only channel members whose email equals a
        /// group MemberId, ignoring case, get a result. For example, channel emails x@a and y@b
        /// against the group member X@A record only X@A.
        /// </summary>
        private void AddProcessChannelMember(InternalO365Group @group, Channel channel)
        {
            // Complete import (export messages to Slack)
            // Add all members of Office 365 Group to Slack Team.
            if (channel.ChannelMembers.Count == 0)
            {
                foreach (var member in @group.Members)
                {
                    AddProcessGroupMemberItemResult(member, @group, channel.DisplayName);
                }
            }
            else
            {
                foreach (var member in channel.ChannelMembers)
                {
                    // group.Members already holds domain-replaced ids from ImportGroupMembers, and
                    // private-channel emails were replaced in ProcessTeam, so both sides of the
                    // comparison use replaced domains.
                    var memberId = @group.Members.FirstOrDefault(m => string.Equals(m.MemberId, member.Email, StringComparison.OrdinalIgnoreCase));

                    if (memberId != null)
                    {
                        AddProcessGroupMemberItemResult(memberId, @group, channel.DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// Only used in Teams to Slack
        /// Teams delta ID logic: itemId = teamId_sourceMemberEmail_cc
        /// </summary>
        private void AddProcessGroupMemberItemResult(InternalSystemGroupMember member, InternalO365Group @group, string channelDisplayName)
        {
            // The domain replacement is written back to the shared group member object, so the
            // change is visible to every later channel.
            var memberMemberId = member.MemberId;

            DomainReplacer.ReplaceDomainAddreses(ref memberMemberId, DomainReplacementType.All, _configuration, null);
            member.MemberId = memberMemberId;

            // The member part joins the id and the channel name, so a member gets a distinct id
            // for each channel. For example, a@x in channel General gives "a@x_General". The
            // group's Id is used here, not its GroupId.
            var itemId = GroupHelper.GetGroupMemberItemId(@group.Id, $"{memberMemberId}_{channelDisplayName}", member.MemberType, member.MemberStatus);

            // Write export result
            try
            {
                // Same history pattern as ImportGroupMembers: an earlier result is saved as
                // already migrated, and a new one is saved with status 200.
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userConfiguration.ImportName, itemId))
                {
                    ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, itemId, _userConfiguration.ImportName, MessageType.GroupMember, true);
                    Log.Trace("Already migrated Member {0} Group (Id:{1})", memberMemberId, @group.GroupId);
                }
                else
                {
                    ItemResult.SaveGroupMemberExportResult(_configuration, _userStatistics, itemId, _userConfiguration.ImportName, JsonConvert.SerializeObject(member), null, 200);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error trying to Get ItemResult.");

                ItemResult.SaveGroupMemberExportResult(_configuration, _userStatistics, itemId, _userConfiguration.ImportName, JsonConvert.SerializeObject(member), e, 500);
            }
        }

        /// <summary>
        /// Registers one channel with the file-system helper. The third parameter is the channel's
        /// private flag: private channels use their own drive's web URL, and standard channels use
        /// the group's SharePoint URL. The method returns false only when a private channel's drive
        /// info cannot be read. Every other outcome returns true.
        /// </summary>
        private bool ProcessChannel(InternalO365Group teamGroup, Channel channel, bool createMissing)
        {
            DriveItem channelFileSystemInfo = null;
            // Site:
            // For private channels only.
            // See SiteUrl for standard channels.
            if (createMissing)
            {
                try
                {
                    // A failed read is logged with a readable message and leaves the value null,
                    // which leads to the false return below.
                    channelFileSystemInfo = GraphServiceReader.GetChannelFileSystemInfo(teamGroup.GroupId, channel.Id);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error trying to get channel file system info in group: {0} channelId: {1}. Error {2}", teamGroup.GroupId, channel.Id, O365GroupHelper.TryGetUserFriendlyMessage(e));
                }
            }

            var channelFileSystemInfoHelper = new ChannelFileSystemInfoHelper(_configuration, _userConfiguration.ImportName);

            if (channelFileSystemInfo == null && createMissing)
            {
                Log.Debug("ChannelFileSystemInfo null for Channel {0} {1}", channel.DisplayName, channel.Id);
                return false;
            }

            // Missing descriptions become empty, and a missing creation time becomes the epoch.
            // The helper's false result is only logged and does not change the return value.
            var name = channelFileSystemInfoHelper.AddUpdateChannel(new InternalChannelFileSystemInfo(_configuration, _userConfiguration.ImportName)
            {
                SourceWebUrl = createMissing ? O365GroupHelper.GetSafePrivateSiteUrl(channelFileSystemInfo.WebUrl) : this.UnifiedGroupMicrosoftTeamUrl,
                UserId = _userConfiguration.ImportName,
                Id = channel.Id,
                DisplayName = channel.DisplayName,
                IsPrivate = createMissing,
                Description = channel.Description ?? string.Empty,
                CreatedDateTime = channel.CreatedDateTime ?? DateTimeUtility.EpochTime
            });

            if (!name)
            {
                Log.Debug("FIXME ChannelId {0} DisplayName {1} was not processed", channel.Id, channel.DisplayName);
            }

            return true;
        }

        private Core.Team GetTeamConfiguration(InternalO365Group group, Microsoft.Graph.Models.Team teamConfiguration)
        {
            // A null team means the group has no team; the caller then assigns null to group.Team
            // and no channels are set on it.
            if (teamConfiguration == null)
            {
                return null;
            }

            // Values from the user configuration take priority. Team values fill in only when a
            // configured value is empty and the team carries AdditionalData. For example, an empty
            // GivenName with FamilyName "Ops" takes the team's display name and keeps "Ops" as the
            // description.
            var description = _userConfiguration.FamilyName;
            var displayName = _userConfiguration.GivenName;

            var hasTeamsInformation = teamConfiguration.AdditionalData != null;

            if (hasTeamsInformation)
            {
                if (string.IsNullOrEmpty(displayName))
                {
                    displayName = teamConfiguration.DisplayName;
                }

                if (string.IsNullOrEmpty(description))
                {
                    description = teamConfiguration.Description;
                }
            }

            // Settings are copied field by field. The Giphy rating enum becomes a string, or null
            // when it is absent. Visibility comes from the group, not from the team.
            var resultTeam = new Core.Team
            {
                Description = description,
                DisplayName = displayName,

                FunSettings = new FunSettings
                {
                    AllowCustomMemes = teamConfiguration.FunSettings.AllowCustomMemes,
                    AllowGiphy = teamConfiguration.FunSettings.AllowGiphy,
                    AllowStickersAndMemes = teamConfiguration.FunSettings.AllowStickersAndMemes,
                    GiphyContentRating = teamConfiguration.FunSettings.GiphyContentRating?.ToString()
                },
                GuestSettings = new GuestSettings
                {

                    AllowCreateUpdateChannels = teamConfiguration.GuestSettings.AllowCreateUpdateChannels,
                    AllowDeleteChannels = teamConfiguration.GuestSettings.AllowDeleteChannels,

                },
                MemberSettings = new MemberSettings
                {
                    AllowAddRemoveApps = teamConfiguration.MemberSettings.AllowAddRemoveApps,
                    AllowCreateUpdateChannels = teamConfiguration.MemberSettings.AllowCreateUpdateChannels,
                    AllowCreateUpdateRemoveConnectors = teamConfiguration.MemberSettings.AllowCreateUpdateRemoveConnectors,
                    AllowCreateUpdateRemoveTabs = teamConfiguration.MemberSettings.AllowCreateUpdateRemoveTabs,
                    AllowDeleteChannels = teamConfiguration.MemberSettings.AllowDeleteChannels
                },

                MessagingSettings = new MessagingSettings
                {
                    AllowChannelMentions = teamConfiguration.MessagingSettings.AllowChannelMentions,
                    AllowOwnerDeleteMessages = teamConfiguration.MessagingSettings.AllowOwnerDeleteMessages,
                    AllowTeamMentions = teamConfiguration.MessagingSettings.AllowTeamMentions,
                    AllowUserDeleteMessages = teamConfiguration.MessagingSettings.AllowUserDeleteMessages,
                    AllowUserEditMessages = teamConfiguration.MessagingSettings.AllowUserEditMessages
                },

                Visibility = group.Visibility
            };

            return resultTeam;
        }

        /// <summary>
        /// Runs one export for the user configuration set by ProcessGroup. Team and document
        /// exports return after the SharePoint URL and channel steps. Only plain groups go on to
        /// the monitor hand-off.
        /// </summary>
        private void ProcessGroups()
        {
            try
            {
                var importMonitor = _importMonitor;
                var userStatistics = _userStatistics;
                var userConfiguration = _userConfiguration;

                // A group export that asks only for mail or calendar, without documents, returns
                // here and records nothing.
                if (userConfiguration.ObjectType == UserType.Group
                    && !userConfiguration.ProcessDocuments
                    && (userConfiguration.ProcessCalendar || userConfiguration.ProcessMail))
                {
                    Log.Debug("ImportGroup Skipping Import Office 365 Group Mail {0} Calendar {1}", userConfiguration.ProcessMail, userConfiguration.ProcessCalendar);
                    return;
                }

                bool isGroupLike = userConfiguration.ObjectType == UserType.TeamSite
                    || userConfiguration.ObjectType == UserType.Group
                    || userConfiguration.ObjectType == UserType.UnifiedGroup;

                // For example, a TeamSite with documents on and channels off gives createMissing
                // true and isTeam false, and the run returns before the monitor.
                bool createMissing = isGroupLike && userConfiguration.ProcessDocuments;

                bool isTeam = isGroupLike && userConfiguration.ProcessChannels;

                // Must run before any access to AllUsers, both just below and in ProcessTeam.
                // Progress is reported through ReportProgress.
                GraphServiceReader.InitialiseUsersCache(userConfiguration.ImportName, ReportProgress);

                List<string> groupsOwned = new List<string>();
                // A failed owned-objects lookup is only logged. groupsOwned then stays empty, so
                // the group is treated as not owned by the admin.
                try
                {
                    if (GraphServiceReader.AllUsers != null && GraphServiceReader.AllUsers.ContainsKey(_configuration.ExchangeWsAdminNameExport))
                    {
                        groupsOwned = GraphServiceReader.GetCachedUserOwnedObjects(GraphServiceReader.AllUsers[_configuration.ExchangeWsAdminNameExport].UniqueId, Direction.Export);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, $"Could not complete GetCachedUserOwnedObjects for admin={_configuration.ExchangeWsAdminNameExport}");
                }

                Log.Debug("ImportTeam createMissing {0}, isTeam {1}", createMissing, isTeam);
                _userStatistics.UpdateStatus("Trying to import Office 365 Group.");

                var userName = _userConfiguration.ExportName;
                Log.Debug("ImportTeam userName {0}", userName);

                // The group is looked up by the export name. A null result ends the run with an
                // exception.
                var group = GraphServiceReader.GetInternalGroupByEmail(userName);

                if (group == null)
                {
                    Log.Debug("Group is null in ImportGroup: {0}", userName);
                    throw new SharePointExporterException("Group is null in ImportGroup: " + userName);
                }

                Log.Debug("ImportTeam is team userName={0},GroupId={1}", userName, group.GroupId);

                // Must be set before ProcessTeam, which passes it to the channel member calls.
                _groupId = group.GroupId;

                if (!isTeam && !createMissing)
                {
                    if (!_configuration.IsTeamsToSpacesImport())
                    {
                        var importId = _userConfiguration.ImportName;
                        // The item id is built from the ImportId read from Graph, before that
                        // value is overwritten below.
                        var itemId = GroupHelper.GetGroupItemId(group.ImportId, _userConfiguration.ExportObjectType.ToString(InvariantCulture));

                        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, importId, itemId))
                        {
                            // An already-migrated group is saved with status 201 and counted as a
                            // success. A new group gets a 200 result, and the counter is not
                            // changed here.
                            ItemResult.SaveGenericResult(_userStatistics, new ItemResultExport(_configuration, importId), itemId,
                             importId, MessageType.Group, "Already migrated", null, 201);
                            _userStatistics.GroupExportSuccess++;
                            Log.Trace("Already migrated Group {0}", group.Email);
                        }
                        else
                        {
                            ItemResult.SaveGroupExportResult(_configuration, _userStatistics, itemId, importId, JsonConvert.SerializeObject(group), null, 200);
                        }
                    }

                    // Members are skipped only in a Teams-to-Spaces direct migration that is in
                    // neither finalize mode. In that case group.Members keeps whatever the reader
                    // returned.
                    if (!_configuration.TeamsDirectMigration
                    || _configuration.FinalizeTeamsDirectMigration
                    || !_configuration.IsTeamsToSpacesImport()
                    || _configuration.GoogleSpacesFinalizeImportModeMigration)
                    {
                        group.Members = ImportGroupMembers(group.GroupId);
                    }

                    // The name, the description and the import id are replaced with values from
                    // the user configuration.
                    group.Name = _userConfiguration.GivenName;
                    group.Description = _userConfiguration.FamilyName;
                    group.ImportId = _userConfiguration.ImportName;

                    O365GroupHelper.CheckAddAdminOwnerMemberGroup(
                        new Common.Models.CheckAddAdminOwnerMemberGroupArgs
                        {
                            IsExport = true,
                            AdminEmail = _configuration.ExchangeWsAdminNameExport,
                            GraphServiceReader = GraphServiceReader,
                            GraphServiceWriter = GraphServiceWriter,
                            GroupId = group.GroupId,
                            IsOwnedObject = groupsOwned.Contains(group.GroupId.ToString()),
                        });
                }

                // Read for every path that gets past the guards. ProcessChannel needs it for
                // standard channels.
                group.SharePointUrl = GraphServiceReader.GetO365GroupSharePointUrl(group.GroupId);
                this.SetUnifiedGroupMicrosoftTeamUrl(group.SharePointUrl);

                // Depends on the export object type, not on isTeam. isTeam is passed on as
                // ProcessTeam's flag.
                if (userConfiguration.ExportObjectType == UserType.MicrosoftTeam)
                {
                    ProcessTeam(group, isTeam);
                }

                if (isTeam || createMissing)
                {
                    if (createMissing)
                    {
                        Log.Debug($"ImportTeam userName={userName} SetUnifiedGroupMicrosoftTeamUrl {this.UnifiedGroupMicrosoftTeamUrl}");
                    }
                    if (isTeam)
                    {
                        Log.Debug($"ImportTeam userName={userName} Import as Team.");
                    }

                    return;
                }

                // Unset flags on the unified group default to false.
                var unifiedGroup = GraphServiceReader.GetUnifiedGroupById(group.GroupId);
                group.AllowExternalSenders = unifiedGroup.AllowExternalSenders ?? false;
                group.AutoSubscribeNewMembers = unifiedGroup.AutoSubscribeNewMembers ?? false;
                O365GroupHelper.CheckRemoveAdmin(true, group.GroupId, group.Members);

                // Reached only for exports that are neither team nor document exports.
                importMonitor.ProcessGroup(group, userStatistics);

                // The flag is set only after a successful hand-off, so a failed group does not
                // count as bootstrapped.
                if (_configuration.IsTeamsToSpacesImport() && _configuration.GoogleSpacesInitializeImportModeMigration)
                {
                    _wasAlreadyBootstrapped = true;
                }
            }
            catch (Exception e)
            {
                // We kill the process by throwing an error, so bubble out the exception
                if (!Controller.Stop)
                {
                    // Logging is suppressed when the stop flag caused the failure. The exception
                    // is always rethrown.
                    Log.Error(e, "ImportGroups");
                }
                throw;
            }
        }

        /// <summary>
        /// Callback for the user-cache load. Page 3 from the cache reads "Retrieving Users (from
        /// Cache); Page 3". The null-conditional call skips the update when statistics have not
        /// been set.
        /// </summary>
        private void ReportProgress(int page, bool fromCache)
        {
            _userStatistics?.UpdateStatus(string.Format(InvariantCulture,
                        $"Retrieving Users ({(fromCache ? "from Cache" : "from Source")}); Page {page}"));
        }
    }
}
