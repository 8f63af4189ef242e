using mireza.Common;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.SharePoint.O365Group.TeamsMetadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.O365Group
{
    // ImportTeamChannelTabs was missing from the sources (the interface and the helpers
    // TabDetailsDiffer/FindDestinationTabId were there). Written after TeamPlannerImporter.ImportTeamPlans:
    // the exported tabs are read back by id, the destination channel is found by name, a tab is
    // created once per source id (remembered in the team's metadata list) and updated when its
    // name or website URL changed.
    public partial class TeamChannelTabImporter
    {
        public void ImportTeamChannelTabs(List<string> exportedChannelTabIds)
        {
            if (exportedChannelTabIds == null || !exportedChannelTabIds.Any())
                return;

            _destinationTeamId = _myDestinationGroupId;
            var metadataListTitle = "TeamChannelTabs_" + StringUtil.MD5(_myDestinationGroupId, false);
            _teamMetadataManager.SetUpMetadata(metadataListTitle);
            var metadataListId = _teamMetadataManager.GetMetadataIdByListTitle(metadataListTitle);
            if (string.IsNullOrEmpty(metadataListId))
                throw new InvalidOperationException("The Teams metadata list " + metadataListTitle + " could not be set up; channel tabs are not imported.");
            _teamMetadataEntries = _teamMetadataManager.GetMetadataItems(metadataListId) ?? new List<TeamMetadataEntry>();

            try
            {
                foreach (var tabId in exportedChannelTabIds)
                {
                    try
                    {
                        ImportTeamChannelTab(tabId);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Importing channel tab {0} into team {1} failed", tabId, _destinationTeamId);
                    }
                }
            }
            finally
            {
                if (_newTeamMetadataEntries.Any())
                    _teamMetadataManager.UpdateMetadata(metadataListId, _newTeamMetadataEntries, false);
                _teamMetadataEntries.AddRange(_newTeamMetadataEntries);
                _newTeamMetadataEntries.Clear();
            }
        }

        private void ImportTeamChannelTab(string tabId)
        {
            var source = new InternalTeamChannelTab(_configurationResolver.Configuration, _myImportName);
            if (!source.Load(tabId))
            {
                Log.Warn("Exported channel tab {0} not found for {1}", tabId, _myImportName);
                return;
            }

            var channel = _serviceReader.GetChannelByName(_destinationTeamId, source.ChannelName);
            if (channel == null)
            {
                Log.Warn("Channel {0} not found in team {1}; tab {2} skipped", source.ChannelName, _destinationTeamId, source.DisplayName);
                return;
            }

            var destinationTabId = FindDestinationTabId(source.Id, TeamMetadataItemType.Tab);
            var existing = string.IsNullOrEmpty(destinationTabId)
                ? null
                : _serviceReader.GetTeamChannelTabs(new Guid(_destinationTeamId), channel.Id)?.FirstOrDefault(t => t.Id == destinationTabId);

            if (existing == null)
            {
                var created = _serviceWriter.AddTeamChannelTab(_tabBuilder.BuildTeamsTab(source), _destinationTeamId, channel.Id);
                if (created != null)
                {
                    _newTeamMetadataEntries.Add(new TeamMetadataEntry
                    {
                        TeamMetadataSourceId = source.Id,
                        TeamMetadataDestinationId = created.Id,
                        TeamMetadataItemType = TeamMetadataItemType.Tab,
                    });
                }
                _myUserStatistics.UpdateStatus($"import channel tab {source.DisplayName}", Core.MigrationState.InProgress);
                return;
            }

            var destination = _tabBuilder.BuildInternalTeamChannelTab(existing, source.ChannelName);
            if (TabDetailsDiffer(source, destination))
                _serviceWriter.UpdateTeamChannelTab(_tabBuilder.BuildTeamsTabUpdate(source, destination), _destinationTeamId, channel.Id);
        }
    }
}
