/*
 * Reads every Planner plan of a group through the Graph reader and stores each plan, its buckets
 * and its tasks as internal records for a later import. For each plan, buckets are fetched and
 * saved first. Tasks are then given their board format, sorted, given their details and saved. The
 * ids of the saved records go to the plan builder, so the saved plan lists its buckets and tasks
 * in that order, and the plan record also gets the name of the channel whose Planner tab points at
 * it. Each saved or failed item writes an item result and bumps a shared counter, and the import
 * monitor is told about each plan and then asked to process the stored ids.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.InternalObjects.TeamPlanner;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using Microsoft.Graph.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace mireza.Migration.SharePoint.O365Group
{
    public class TeamPlannerExporter : ITeamPlannerExporter
    {
        private readonly NLog.Logger _logger = LogManager.GetLogger(StringTable.GetString(-1728286697));

        private readonly Core.Configuration _configuration;

        /// <summary>
        /// Graph reader used for every fetch in this class; its AllUsers list is passed to the task
        /// builder, so its users cache must be loaded before any task is built.
        /// </summary>
        private readonly IGraphServiceReader _graphServiceReader;
        private readonly IImportMonitor _importMonitor;

        private ITeamPlanBuilder _teamPlanBuilder;

        private UserConfiguration _userConfiguration;
        /// <summary>
        /// Counters are shared by plans, buckets and tasks: each save success or caught failure
        /// increments OtherExportSuccess or OtherExportFailure, and the same object is passed to
        /// the import monitor.
        /// </summary>
        private readonly UserStatistics _userStatistics;

        private string _userId;

        /// <summary>
        /// Export name taken from the user statistics at construction; it is used in log messages
        /// and in item result details.
        /// </summary>
        private string _userObjectName;

        /// <summary> The initialize. </summary>
        /// <param name="configuration"> The configuration. </param>
        /// <param name="importMonitor"> The import Monitor. </param>
        /// <param name="userStatistics"> The user statistics. </param>
        /// <param name="userConfiguration"> The user configuration. </param>
        /// <exception cref="ArgumentNullException"> </exception>
        public TeamPlannerExporter(
            Core.Configuration configuration,
            IImportMonitor importMonitor,
            UserStatistics userStatistics,
            UserConfiguration userConfiguration,
            string userId)
        {
            _configuration = configuration ?? throw new ArgumentNullException(StringTable.GetString(-1728286671));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(StringTable.GetString(-1728286678));
            _userStatistics = userStatistics ?? throw new ArgumentNullException(StringTable.GetString(-1728286681));
            _userConfiguration = userConfiguration ?? throw new ArgumentNullException(StringTable.GetString(-1728286256));
            _userId = userId ?? throw new ArgumentNullException(StringTable.GetString(-1728286259));

            // Builds its own Graph reader from a resolver over the configuration, with the two
            // resolver flags passed as fixed values.
            var serviceFactory = new GraphServiceFactory();
            this._graphServiceReader =
                serviceFactory.CreateServiceReader(new ConfigurationResolver(this._configuration, true, false));

            // The users cache for this user id is loaded here, before any export, because building
            // a task reads the reader's AllUsers.
            this._graphServiceReader.InitialiseUsersCache(this._userId);

            this._teamPlanBuilder = new TeamPlanBuilder(this._configuration, this._userId);

            this._userObjectName = this._userStatistics.UserExportName;
        }

        /// <summary>
        /// Takes a ready reader and builder instead of creating them; unlike the other constructor
        /// it does not call InitialiseUsersCache, so AllUsers is whatever the given reader already
        /// holds.
        /// </summary>
        public TeamPlannerExporter(
            Core.Configuration configuration,
            IImportMonitor importMonitor,
            IGraphServiceReader graphServiceReader,
            ITeamPlanBuilder teamPlanBuilder,
            UserStatistics userStatistics,
            UserConfiguration userConfiguration,
            string userId)
        {
            this._configuration = configuration ?? throw new ArgumentNullException(StringTable.GetString(-1728286266));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(StringTable.GetString(-1728286221));
            this._graphServiceReader = graphServiceReader ?? throw new ArgumentNullException(StringTable.GetString(-1728286228));
            this._teamPlanBuilder = teamPlanBuilder ?? throw new ArgumentNullException(StringTable.GetString(-1728286311));
            this._userStatistics = userStatistics ?? throw new ArgumentNullException(StringTable.GetString(-1728286318));
            this._userConfiguration = userConfiguration ?? throw new ArgumentNullException(StringTable.GetString(-1728286321));
            this._userId = userId ?? throw new ArgumentNullException(StringTable.GetString(-1728286280));

            this._userObjectName = this._userStatistics.UserExportName;
        }

        /// <summary> Exports the Teams Plans. </summary>
        public void ExportTeamPlans(Guid groupId)
        {
            // Export stops at once when Planner export is turned off in the configuration; nothing
            // is fetched, saved or counted.
            if (!this._configuration.ExportTeamsPlanner)
            {
                _logger.Debug(StringTable.GetString(-1728286283), StringTable.GetString(-1728286389));
                return;
            }

            // The outer try catches failures of the plan list fetch and of ProcessStoredIds, which
            // are only logged with the group id; per-plan failures are caught inside the loop so
            // one plan does not stop the others.
            try
            {
                _logger.Debug(StringTable.GetString(-1728286350));

                // Get the Associated Plans
                var teamPlans = this._graphServiceReader.GetTeamPlans(groupId.ToString(), new List<HttpStatusCode>() { HttpStatusCode.Forbidden });
                // A null or empty plan list returns before ProcessStoredIds is reached.
                if (teamPlans is null || !teamPlans.Any())
                {
                    _logger.Warn(StringTable.GetString(-1728286438), groupId);
                    return;
                }

                foreach (var plan in teamPlans)
                {
                    try
                    {
                        // Ids are collected in the order the loops below save items. A build that
                        // threw returns null and is left out, while an item whose Save returned
                        // false is still returned and so still listed.
                        var bucketIds = new List<string>();
                        var taskIds = new List<string>();

                        // Get the plan's buckets
                        var buckets = this._graphServiceReader.GetTeamPlanBuckets(plan.Id);

                        // Get the plan's details
                        var planDetails = this._graphServiceReader.GetTeamPlanDetails(plan.Id);
                        // Details are attached to the Graph plan object itself so the builder
                        // receives them together with the plan.
                        plan.Details = planDetails;

                        // Process sort buckets on OrderHint
                        if (buckets is null || !buckets.Any())
                        {
                            _logger.Warn(StringTable.GetString(-1728286411), plan.Id);
                        }
                        else
                        {
                            // Descending ordinal order on OrderHint: for hints "8a" and "7z" the
                            // first characters decide, '8' is above '7', so "8a" is saved and
                            // listed first.
                            foreach (var bucket in buckets
                                .OrderByDescending(
                                    bucket => bucket.OrderHint,
                                    StringComparer.Ordinal))
                            {
                                var iTeamPlanBucket = this.BuildInternalTeamPlanBucketExport(bucket);
                                if (iTeamPlanBucket != null)
                                {
                                    bucketIds.Add(iTeamPlanBucket.Id);
                                }
                            }
                        }

                        // Get the plan's tasks
                        var tasks = this._graphServiceReader.GetTeamPlanTasks(plan.Id);

                        // Process sort tasks on OrderHint
                        if (tasks is null || !tasks.Any())
                        {
                            _logger.Warn(StringTable.GetString(-1728284981), plan.Id);
                        }
                        else
                        {
                            // Board formats are fetched for all tasks before sorting because the
                            // sort key reads them; a task whose fetch failed keeps its previous
                            // value.
                            foreach (var task in tasks)
                            {
                                SetTasksBucketTaskBoardFormat(task);
                            }

                            // With StringComparer.Ordinal a null key sorts below any string, so in
                            // this descending order tasks without a board format or order hint
                            // come last.
                            foreach (var task in tasks
                                .OrderByDescending(
                                    task => task.BucketTaskBoardFormat?.OrderHint,
                                    StringComparer.Ordinal))
                            {
                                // One details request per task, made in sorted order just before
                                // that task is built.
                                var taskDetails = this._graphServiceReader.GetTeamPlanTaskDetails(task.Id);

                                task.Details = taskDetails;

                                var iTeamPlanTask = this.BuildInternalTeamPlanTaskExport(task);
                                if (iTeamPlanTask != null)
                                {
                                    taskIds.Add(iTeamPlanTask.Id);
                                }
                            }
                        }

                        //Build the internal team plan, includes the tab definitions
                        var iTeamPlan = this.BuildInternalTeamPlanExport(plan, groupId, bucketIds, taskIds);
                        // Only plans returned by the builder reach the import monitor; a plan
                        // whose Save returned false is still returned, so it is still passed on.
                        if (iTeamPlan != null)
                        {
                            this._importMonitor?.CheckImport(
                            iTeamPlan.Id,
                            0,
                            this._userStatistics,
                            MessageType.TeamPlan);
                        }
                    }
                    catch (Exception e)
                    {
                        // Reached when a fetch for this plan throws; buckets and tasks saved
                        // before the failure stay saved and counted, and no plan record is
                        // written.
                        _logger.Error(e, StringTable.GetString(-1728284945), plan?.Title, plan?.Id);

                        if (plan != null)
                        {
                            // Report the user's item has failed for some reason           
                            var itemResult = ItemExporterBase.GetItemResultExport(
                                this._configuration,
                                plan.Id,
                                this._userConfiguration.ImportName,
                                MessageType.Other);

                            // The failure result carries the user id and the number 500 through
                            // the details format.
                            itemResult.Details = string.Format(
                                StringTable.GetString(-1728285011),
                                this._userId,
                                500);

                            itemResult.Save(true);
                            this._userStatistics.OtherExportFailure++;
                        }
                    }
                }

                // Update the user statistics
                this._importMonitor?.ProcessStoredIds(this._userStatistics, MessageType.TeamPlan);
            }
            catch (Exception e)
            {
                _logger.Error(e, StringTable.GetString(-1728285105), groupId);
            }
        }

        /// <summary>
        /// Searches every channel with a display name and every tab in it whose app id equals a
        /// fixed id, fetching that tab's details and comparing its configuration with the plan id;
        /// on a match the channel's display name is set on the plan. A Graph failure is logged and
        /// ends the search, and a plan with no match gets an empty channel name, which the importer
        /// treats as no tab to create.
        /// </summary>
        private void AddTeamPlanChannelNameToTask(Guid groupId, InternalTeamPlan iTeamPlan)
        {
            try
            {
                _logger.Debug(StringTable.GetString(-1728285172), groupId, iTeamPlan.Id);

                // Get the channels from the group
                var channels = this._graphServiceReader.GetChannels(groupId);
                foreach (var channel in channels)
                {
                    if (String.IsNullOrEmpty(channel.DisplayName))
                    {
                        // No display name
                        continue;
                    }

                    // Check each channel's tabs
                    var tabs = this._graphServiceReader.GetTeamChannelTabs(groupId, channel.Id);
                    foreach (var tab in tabs)
                    {
                        // Tabs without an app or with a different app id are skipped before the
                        // details request.
                        if (tab.TeamsApp is null || !tab.TeamsApp.Id.Equals(StringTable.GetString(-1728285698)))
                        {
                            continue;
                        }

                        var tabDetails = this._graphServiceReader.GetTeamTabDetails(groupId.ToString(), channel.Id, tab.Id);

                        if (!CheckIfTeamPlanMatchesTab(tabDetails, iTeamPlan.Id))
                        {
                            continue;
                        }

                        iTeamPlan.ChannelName = channel.DisplayName;
                        // The break leaves only this channel's tab loop; later channels are still
                        // searched, and a later match replaces the name.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, StringTable.GetString(-1728284729));
            }

            // Set to empty when missing
            iTeamPlan.ChannelName = iTeamPlan.ChannelName ?? string.Empty;
        }

        /// <summary>
        /// True only when the tab configuration has a non-empty EntityId containing the plan id
        /// with the same fixed string placed before and after it, so an id that appears only inside
        /// a longer run without that string around it does not match.
        /// </summary>
        private bool CheckIfTeamPlanMatchesTab(TeamsTab tabDetails, string id)
        {
            if (tabDetails.Configuration != null &&
                !string.IsNullOrEmpty(tabDetails.Configuration.EntityId) &&
                tabDetails.Configuration.EntityId.Contains(StringTable.GetString(-1728264825) + id + StringTable.GetString(-1728264825)))
            {
                return true;
            }

            return false;
        }

        /// <summary> Builds internal team plan. </summary>
        private InternalTeamPlan BuildInternalTeamPlanExport(
            PlannerPlan plan,
            Guid groupId,
            List<string> bucketIds,
            List<string> taskIds)
        {
            // A null plan produces no record, no item result and no counter change.
            if (plan is null)
            {
                return null;
            }

            try
            {
                _logger.Debug(StringTable.GetString(-1728284797), plan.Title, plan.Id, _userObjectName);

                // The builder receives the bucket and task id lists in the order they were saved.
                var iTeamPlan = this._teamPlanBuilder.BuildInternalTeamPlanExport(plan, bucketIds, taskIds);

                // Set its channel name
                AddTeamPlanChannelNameToTask(groupId, iTeamPlan);

                // Save it
                var saved = iTeamPlan.Save(true);

                // Success is recorded only when Save returns true; a false save is just logged,
                // yet the plan is still returned to the caller.
                if (saved)
                {
                    // Report the user's item has succeeded
                    var itemResult = ItemExporterBase.GetItemResultExport(
                        this._configuration,
                        iTeamPlan.Id,
                        this._userConfiguration.ImportName,
                        MessageType.Other);

                    // Details text joins fixed strings with the plan title and the user export
                    // name.
                    itemResult.Details = StringTable.GetString(-1728284857) + plan.Title + StringTable.GetString(-1728293342) + _userObjectName + StringTable.GetString(-1728292905);
                    itemResult.Save(true);
                    this._userStatistics.OtherExportSuccess++;
                }
                else
                {
                    _logger.Error(StringTable.GetString(-1728284823), iTeamPlan.Id);
                }

                return iTeamPlan;
            }
            catch (Exception e)
            {
                _logger.Error(e, StringTable.GetString(-1728284868), plan?.Title, plan?.Id);

                // Because null plans return early, plan is set here; a failure result with title,
                // export name and 500 is saved and the failure counter goes up.
                if (plan != null)
                {
                    // Report the user's item has failed for some reason           
                    var itemResult = ItemExporterBase.GetItemResultExport(
                        this._configuration,
                        plan.Id,
                        this._userConfiguration.ImportName,
                        MessageType.Other);

                    itemResult.Details = string.Format(
                        StringTable.GetString(-1728285443),
                        plan.Title,
                        this._userObjectName,
                        500);

                    itemResult.Save(true);
                    this._userStatistics.OtherExportFailure++;
                }
            }

            return null;
        }

        /// <summary> Builds internal team plan bucket. </summary>
        /// <returns> The InternalTeamPlanBucket. </returns>
        private InternalTeamPlanBucket BuildInternalTeamPlanBucketExport(PlannerBucket bucket)
        {
            if (bucket is null)
            {
                return null;
            }

            try
            {
                _logger.Debug(StringTable.GetString(-1728285547), bucket.Name, bucket.Id, this._userId);

                // Bucket records are built and saved on their own; the plan learns of a bucket
                // only through the id returned to the caller.
                var iTeamPlanBucket = this._teamPlanBuilder.BuildInternalTeamPlanBucketExport(bucket);

                // Save it
                var saved = iTeamPlanBucket.Save(true);

                // Same pattern as for plans: a true save writes a success result and counts it, a
                // false save is only logged but the record is still returned.
                if (saved)
                {
                    // Report the user's item has succeeded
                    var itemResult = ItemExporterBase.GetItemResultExport(
                        this._configuration,
                        iTeamPlanBucket.Id,
                        this._userConfiguration.ImportName,
                        MessageType.Other);

                    itemResult.Details = StringTable.GetString(-1728285621) + bucket.Name + StringTable.GetString(-1728293342) + this._userObjectName + StringTable.GetString(-1728292905);
                    itemResult.Save(true);
                    this._userStatistics.OtherExportSuccess++;
                }
                else
                {
                    _logger.Error(StringTable.GetString(-1728285582), iTeamPlanBucket.Id);
                }

                return iTeamPlanBucket;
            }
            catch (Exception e)
            {
                // bucket is never null here because of the guard above, so its name and id are
                // read directly for the log and the failure result.
                _logger.Error(e, StringTable.GetString(-1728285635), bucket.Name, bucket.Id);

                // Report the user's item has failed for some reason           
                var itemResult = ItemExporterBase.GetItemResultExport(
                    this._configuration,
                    bucket.Id,
                    this._userConfiguration.ImportName,
                    MessageType.Other);

                itemResult.Details = string.Format(
                    StringTable.GetString(-1728285199),
                    bucket.Name,
                    this._userObjectName,
                    500);

                itemResult.Save(true);
                this._userStatistics.OtherExportFailure++;
            }

            return null;
        }

        /// <summary> Builds internal team plan task. </summary>
        /// <returns> The InternalTeamPlanTask. </returns>
        private InternalTeamPlanTask BuildInternalTeamPlanTaskExport(
            PlannerTask task)
        {
            if (task is null)
            {
                return null;
            }

            try
            {
                _logger.Debug(StringTable.GetString(-1728285298), task.Title, task.Id, this._userObjectName);

                // Tasks are built with the reader's full user list alongside the task, which is
                // why the users cache must already be loaded.
                var iTeamPlanTask = this._teamPlanBuilder.BuildInternalTeamPlanTaskExport(task, this._graphServiceReader.AllUsers);

                // Save it
                var saved = iTeamPlanTask.Save(true);

                if (saved)
                {
                    // Report the user's item has succeeded
                    var itemResult = ItemExporterBase.GetItemResultExport(
                        this._configuration,
                        iTeamPlanTask.Id,
                        this._userConfiguration.ImportName,
                        MessageType.Other);

                    itemResult.Details = StringTable.GetString(-1728285319) + task.Title + StringTable.GetString(-1728293342) + this._userObjectName + StringTable.GetString(-1728292905);
                    itemResult.Save(true);
                    this._userStatistics.OtherExportSuccess++;
                }
                else
                {
                    _logger.Error(StringTable.GetString(-1728285330), iTeamPlanTask.Id);
                }

                return iTeamPlanTask;
            }
            catch (Exception e)
            {
                // The failure result is filed under the task's id; task is set here because null
                // tasks return at the guard above.
                _logger.Error(e, StringTable.GetString(-1728285387), task?.Title, task?.Id);

                // Report the user's item has failed for some reason           
                var itemResult = ItemExporterBase.GetItemResultExport(
                    this._configuration,
                    task.Id,
                    this._userConfiguration.ImportName,
                    MessageType.Other);

                itemResult.Details = string.Format(
                    StringTable.GetString(-1728288023),
                    task?.Title,
                    task?.Id,
                    this._userObjectName,
                    500);

                itemResult.Save(true);
                this._userStatistics.OtherExportFailure++;
            }

            return null;
        }

        /// <summary> Sets the tasks bucket task board format. </summary>
        /// <param name="task"> The task. </param>
        private void SetTasksBucketTaskBoardFormat(PlannerTask task)
        {
            // A failed board-format fetch is only a warning: the task is still sorted and exported
            // with its earlier BucketTaskBoardFormat value.
            try
            {
                task.BucketTaskBoardFormat = this._graphServiceReader.GetBucketTaskBoardFormat(task.Id);
            }
            catch (Exception e)
            {
                _logger.Warn(e, StringTable.GetString(-1728288070));
            }
        }
    }
}
