/*
 * Exports the tabs of every channel in a team. It asks the Graph reader for the team's channels,
 * then for each channel's tabs, then for each tab's details, and keeps only tabs whose app id is
 * in a fixed list of platform tab ids. Each kept tab is turned into an internal object by the tab
 * builder, saved, recorded as an item result and counted in the user statistics. The import
 * monitor is then told about the tab, and once per channel that has tabs it is asked to process
 * the stored ids. Failures are logged and contained per tab, per channel and per team, so one bad
 * tab does not stop the rest.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using NLog;
using mireza.Common;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.InternalObjects;
using Constants = mireza.Migration.Core.Constants;

namespace mireza.Migration.SharePoint.O365Group
{
    public class TeamChannelTabExporter :
        Interfaces.ITeamChannelTabExporter
    {
        private static readonly NLog.Logger Log =
            NLog.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        private readonly Core.Configuration _configuration;
        private readonly Common.Interfaces.IGraphServiceReader _serviceReader;
        private readonly ITeamChannelTabBuilder _tabBuilder;
        private readonly Core.UserConfiguration _statisticsUserConfiguration;
        private readonly Core.UserStatistics _myUserStatistics;

        private readonly string _myExportName;

        private readonly IImportMonitor _importMonitor;

        /// <summary>
        /// App ids of tabs that are exported at all: the conversations tab plus every id in
        /// _platformTabIdsOverwritten. A tab from any other app is skipped with only a trace
        /// message.
        /// </summary>
        private readonly List<string> _platformTabIds;

        /// <summary>
        /// App ids for files, planner, wiki and OneNote tabs. These are exported only when
        /// RecordDocumentIds is on in the configuration and ProcessDocuments is on for the user.
        /// </summary>
        private readonly List<string> _platformTabIdsOverwritten;

        public TeamChannelTabExporter(Core.Configuration configuration, IImportMonitor importMonitor, Core.UserStatistics userStatistics, Core.UserConfiguration userConfiguration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            _configuration = configuration;
            _importMonitor = importMonitor;
            _myUserStatistics = userStatistics;
            _statisticsUserConfiguration = userConfiguration;
            var serviceFactory = new GraphServiceFactory();

            _serviceReader = serviceFactory.CreateServiceReader(new ConfigurationResolver(_configuration, true, false));

            _serviceReader.InitialiseUsersCache(userId);

            _tabBuilder = new TeamChannelTabBuilder(_configuration, userId);

            _myExportName = _myUserStatistics.UserExportName;

            _platformTabIdsOverwritten = new List<string>()
            {
                Constants.TabConfigurations.TabIdFiles,
                Constants.TabConfigurations.TabIdPlanner,
                Constants.TabConfigurations.TabIdWiki,
                Constants.TabConfigurations.TabIdOneNote
            };

            _platformTabIds = new List<string>()
            {
                Constants.TabConfigurations.TabIdConversations
            };

            // Appending here makes every overwritten id also a platform id, so _platformTabIds
            // holds five entries. The nested check in ExportTeamChannelTabs only reaches the
            // overwritten test for ids that passed the platform test.
            _platformTabIds.AddRange(_platformTabIdsOverwritten);
        }


        /// <inheritdoc />
        public void ExportTeamChannelTabs(Guid teamId)
        {
            ThrowIf.Argument.IsEmpty(teamId, nameof(teamId));

            // When the export switch is off, nothing is read from Graph and the method returns at
            // once.
            if (!_configuration.ExportTeamChannelTabs)
            {
                Log.Debug("_configuration.ExportTeamChannelTabs is disabled", nameof(ExportTeamChannelTabs));

                return;
            }

            try
            {
                Log.Debug("{0}", teamId);


                var channels = _serviceReader.GetChannels(teamId);


                foreach (var channelItem in channels)
                {
                    try
                    {
                        // With TeamsDirectMigration on, shared and private channels are skipped
                        // whole, and their tabs are never read.
                        if (_configuration.TeamsDirectMigration &&
                            O365GroupHelper.IsSharedOrPrivateChannel(channelItem.MembershipType))
                        {
                            Log.Warn($"Skipping '{channelItem.DisplayName}' channel {channelItem.Id} - because TeamsDirectMigration is enabled");
                            continue;
                        }

                        var tabs = _serviceReader.GetTeamChannelTabs(teamId, channelItem.Id);
                        // A channel with no tabs only logs a warning, and ProcessStoredIds is not
                        // called for it.
                        if (CollectionChecks.HasItems(tabs))
                        {
                            Log.Debug($"[{tabs.Count}] '{channelItem.Id}' '{channelItem.DisplayName}'");

                            foreach (var tab in tabs)
                            {
                                try
                                {
                                    // Details are fetched for each tab because the app id used for
                                    // filtering comes from tabConfig.TeamsApp.
                                    var tabConfig = _serviceReader.GetTeamTabDetails(teamId.ToString(), channelItem.Id, tab.Id);

                                    if (tabConfig != null)
                                    {
                                        if (_platformTabIds.Contains(tabConfig.TeamsApp.Id))
                                        {
                                            if (_platformTabIdsOverwritten.Contains(tabConfig.TeamsApp.Id))
                                            {
                                                // Example: a Planner tab with RecordDocumentIds on
                                                // but ProcessDocuments off is skipped. A
                                                // conversations tab is never held back by these two
                                                // switches.
                                                if (!_configuration.RecordDocumentIds || !_statisticsUserConfiguration.ProcessDocuments)
                                                {
                                                    Log.Warn($"Skipping {tabConfig.TeamsApp.Id} {tab.Id} - because process files and record document ids are not enabled");
                                                    continue;
                                                }
                                            }

                                            var tabInternal = ExportInternalTeamChannelTab(tabConfig, channelItem.DisplayName);

                                            if (tabInternal != null)
                                            {
                                                // CheckImport gets the id of every tab the builder
                                                // returned, even when its save failed, with 0 as the
                                                // second argument.
                                                _importMonitor?.CheckImport(tabInternal.Id, 0, _myUserStatistics, MessageType.ChannelTab);
                                            }
                                        }
                                        else
                                        {
                                            Log.Trace($"Skipping tab {tabConfig.TeamsApp.Id} {tab.Id}");
                                        }
                                    }
                                    else
                                    {
                                        Log.Warn($"No tab config {tab.DisplayName} {tab.Id}");
                                    }
                                }
                                catch (Exception tabEx)
                                {
                                    // Catching per tab lets the loop go on with the next tab. The
                                    // channel-level catch below does the same for whole channels,
                                    // and the outer catch covers the channel list read itself.
                                    Log.Error(tabEx, "[{Name}] {Id}", tab.DisplayName, tab.Id);
                                }
                            }

                            _importMonitor?.ProcessStoredIds(_myUserStatistics, MessageType.ChannelTab);
                        }
                        else
                        {
                            Log.Warn($"[{channelItem.DisplayName}] Channel [{channelItem.Id}] has no tabs");
                        }
                    }
                    catch (Exception channelEx)
                    {
                        Log.Error(channelEx, "{Id}", channelItem.Id);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "{Id}", teamId);
            }
        }

        /// <summary>
        /// Builds the internal tab from the Graph tab, saves it, writes an item result under the
        /// user's import name and raises the success or failure counter. If the builder returns
        /// null, nothing is written or counted and null is returned to the caller.
        /// </summary>
        private InternalTeamChannelTab ExportInternalTeamChannelTab(TeamsTab tab, string channelName)
        {
            var data = _tabBuilder.BuildInternalTeamChannelTab(tab, channelName);

            if (data != null)
            {
                if (data.Save())
                {
                    var itemResult = ItemExporterBase.GetItemResultExport(_configuration, data.Id, _statisticsUserConfiguration.ImportName, MessageType.ChannelTab);
                    // The item result is written only after data.Save() succeeds, so its details
                    // name the tab and this user's export name.
                    itemResult.Details = $"Export of '{tab.DisplayName}' Tab in {_myExportName} successful";
                    itemResult.Save(true);
                    _myUserStatistics.OtherExportSuccess++;
                }
                else
                {
                    Log.Error("", data.Id);
                    var itemResult = ItemExporterBase.GetItemResultExport(_configuration, data.Id, _statisticsUserConfiguration.ImportName, MessageType.ChannelTab);
                    // A failed save is reported with the numeric value of InternalServerError,
                    // 500, in the details text.
                    itemResult.Details = $"Export of '{tab.DisplayName}' Tab in {_myExportName} failed - error code {(int)HttpStatusCode.InternalServerError}";
                    itemResult.Save(true);
                    _myUserStatistics.OtherExportFailure++;
                }
            }

            return data;
        }
    }
}
