/*
 * Recreates exported Planner plans in a destination group and records what it adds in a metadata
 * list, so that a rerun can see a tab already exists. For each exported id it loads the metadata
 * list named from that id's MD5 hash, then reads the stored plan record and its buckets and tasks.
 * Each stored bucket id is mapped to the Id of the bucket read for the destination, so tasks can
 * be placed. It ends by adding a Planner tab to the channel named in the stored record, unless
 * metadata already holds a Tab entry for that id. New metadata entries are queued in a shared list
 * and written out, then cleared, after each id whatever the outcome.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects.TeamPlanner;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using mireza.Migration.SharePoint.O365Group.TeamsMetadata;
using Microsoft.Graph.Models;
using MoreLinq;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.O365Group
{
    public partial class TeamPlannerImporter : ITeamPlannerImporter
    {
        private static readonly NLog.Logger Logger = LogManager.GetLogger(StringTable.GetString(-1728288256));

        /// <summary>
        /// Holds the configuration and supplies the Domain used when building tab definitions.
        /// </summary>
        private readonly ConfigurationResolver _configurationResolver;

        private readonly IGraphServiceReader _graphServiceReader;
        private readonly IGraphServiceWriter _graphServiceWriter;
        private readonly IUserStatistics _statistics;

        private readonly ITeamPlanBuilder _teamPlanBuilder;
        private readonly ITeamMetadataManager _teamsMetadataManager;
        private readonly string _userObjectName;
        private readonly string _destinationGroupId;

        /// <summary>
        /// Metadata list id for the exported id being processed; replaced for each id and used by
        /// UpdateMetadata in the finally block.
        /// </summary>
        private string _metadataIdPlans;
        /// <summary>
        /// Entries already stored in the current metadata list, reloaded for each id;
        /// GetTeamPlanBucketDestinationId searches it.
        /// </summary>
        private List<TeamMetadataEntry> _plansMetadataItems = new List<TeamMetadataEntry>();

        /// <summary>
        /// Entries created while processing the current id, written out and then cleared after each
        /// id.
        /// </summary>
        private readonly List<TeamMetadataEntry> _plans_metadataEntriestoBeAdded = new List<TeamMetadataEntry>();

        /// <summary> The initialize. </summary>
        /// <param name="configuration"> The configuration. </param>
        /// <param name="statistics"> The statistics. </param>
        /// <param name="userConfiguration"> The user configuration. </param>
        /// <exception cref="ArgumentNullException"> </exception>
        public TeamPlannerImporter(
            Core.Configuration configuration,
            IUserStatistics statistics,
            UserConfiguration userConfiguration,
            string destinationGroupId)
        {
            ThrowIf.Argument.IsNull(configuration, StringTable.GetString(-1728290908));
            ThrowIf.Argument.IsNull(statistics, StringTable.GetString(-1728293030));
            ThrowIf.Argument.IsNull(userConfiguration, StringTable.GetString(-1728293891));
            // ImportName is also checked, since it is the user name given to the builder, the
            // users cache and the database access.
            ThrowIf.Argument.IsEmpty(userConfiguration.ImportName, StringTable.GetString(-1728250302));
            ThrowIf.Argument.IsEmpty(destinationGroupId, StringTable.GetString(-1728293043));

            this._configurationResolver = new ConfigurationResolver(configuration, false, false);
            this._statistics = statistics;
            this._userObjectName = userConfiguration.ImportName;
            this._destinationGroupId = destinationGroupId;

            this._teamPlanBuilder = new TeamPlanBuilder(this._configurationResolver.Configuration, this._userObjectName);

            IGraphServiceFactory serviceFactory = new GraphServiceFactory();
            this._graphServiceReader = serviceFactory.CreateServiceReader(this._configurationResolver);
            this._graphServiceWriter = serviceFactory.CreateServiceWriter(this._configurationResolver);

            this._graphServiceReader.InitialiseUsersCache(this._userObjectName);

            // new Guid throws a FormatException when the destination id is not a GUID string, so
            // construction fails before the SharePoint URL request.
            var groupId = new Guid(destinationGroupId);

            // The group's SharePoint URL is handed to the metadata manager, together with a CSOM
            // client built on the same resolver.
            var sharePointUrl = this._graphServiceReader.GetO365GroupSharePointUrl(groupId);
            var csomClient = new OneDriveCsomClient(this._configurationResolver);
            this._teamsMetadataManager =
                new TeamMetadataManager(this._configurationResolver, this._graphServiceReader, csomClient, sharePointUrl);
        }

        /// <summary>
        /// Takes ready services; the configuration and injected objects are null-checked here,
        /// while no users cache is loaded and the destination id is not parsed as a Guid.
        /// </summary>
        public TeamPlannerImporter(
            Core.Configuration configuration,
            ITeamPlanBuilder teamPlanBuilder,
            IGraphServiceReader graphServiceReader,
            IGraphServiceWriter graphServiceWriter,
            ITeamMetadataManager teamMetadataManager,
            IUserStatistics statistics,
            UserConfiguration userConfiguration,
            string destinationGroupId)
        {
            if (configuration is null)
            {
                throw new ArgumentNullException(StringTable.GetString(-1728288171));
            }

            this._configurationResolver = new ConfigurationResolver(configuration, false, false);
            this._teamPlanBuilder = teamPlanBuilder ?? throw new ArgumentNullException(StringTable.GetString(-1728288178));
            this._graphServiceReader = graphServiceReader ?? throw new ArgumentNullException(StringTable.GetString(-1728288133));
            this._graphServiceWriter = graphServiceWriter ?? throw new ArgumentNullException(StringTable.GetString(-1728288140));
            this._teamsMetadataManager = teamMetadataManager ?? throw new ArgumentNullException(StringTable.GetString(-1728288159));
            this._statistics = statistics ?? throw new ArgumentNullException(StringTable.GetString(-1728288230));
            this._userObjectName = userConfiguration.ImportName ?? throw new ArgumentNullException(StringTable.GetString(-1728250302));
            this._destinationGroupId = destinationGroupId ?? throw new ArgumentNullException(StringTable.GetString(-1728288233));
        }

        /// <summary> Imports the Teams plans. </summary>
        /// <param name="exportedTeamPlanIds"> The related group ids. </param>
        public void ImportTeamPlans(List<string> exportedTeamPlanIds)
        {
            // Uses the same flag as the export, so plans are imported only when Planner export is
            // on.
            if (!this._configurationResolver.Configuration.ExportTeamsPlanner)
            {
                return;
            }

            if (exportedTeamPlanIds is null || !exportedTeamPlanIds.Any())
            {
                return;
            }

            Logger.Debug(StringTable.GetString(-1728288214));

            // Three database accessors, one per record type, are created once per call and reused
            // for every id.
            var planDbAccess = DbAccessFactory.Create(this._configurationResolver.Configuration, typeof(InternalTeamPlan), this._userObjectName, false, false, false);
            var bucketDbAccess = DbAccessFactory.Create(this._configurationResolver.Configuration, typeof(InternalTeamPlanBucket), this._userObjectName, false, false, false);
            var taskDbAccess = DbAccessFactory.Create(this._configurationResolver.Configuration, typeof(InternalTeamPlanTask), this._userObjectName, false, false, false);

            foreach (var groupId in exportedTeamPlanIds)
            {
                var documentTitle = string.Empty;

                try
                {
                    // Each exported id gets its own metadata list, named from a fixed prefix plus
                    // the MD5 of the id, so the same id always maps to the same list.
                    var plans_metadataHash = StringUtil.MD5(groupId, false);

                    var plans_metadataListTitle = StringTable.GetString(-1728293101) + plans_metadataHash;

                    Logger.Debug(StringTable.GetString(-1728287790), groupId, plans_metadataListTitle);

                    this._teamsMetadataManager.SetUpMetadata(plans_metadataListTitle);

                    this._metadataIdPlans = this._teamsMetadataManager.GetMetadataIdByListTitle(plans_metadataListTitle);

                    // Metadata should exist , otherwise channels will not be identified
                    if (string.IsNullOrEmpty(this._metadataIdPlans))
                    {
                        // An empty metadata id ends this id through the catch; the finally block
                        // still calls UpdateMetadata.
                        throw new ArgumentNullException(StringTable.GetString(-1728287858));
                    }

                    this._plansMetadataItems = this._teamsMetadataManager.GetMetadataItems(this._metadataIdPlans);

                    // A null plan skips the id; the finally block still flushes and clears pending
                    // entries.
                    var (plan, importPlan) = this.ReadTeamPlanFromDatabase(groupId, planDbAccess);

                    if (plan is null)
                    {
                        continue;
                    }

                    // Set the title in case of error
                    documentTitle = plan.Title;

                    var planId = plan.Id;

                    // Maps each stored bucket id to the Id of the bucket read for it; buckets that
                    // come back null are left out, and a repeated stored id makes Add throw,
                    // ending this id in the catch.
                    var indexedBuckets = new Dictionary<string, string>();

                    foreach (var bucketId in importPlan.BucketIds)
                    {
                        var bucket = this.ReadTeamPlanBucketFromDatabase(bucketId, planId, bucketDbAccess);
                        if (bucket is null)
                        {
                            continue;
                        }

                        indexedBuckets.Add(bucketId, bucket.Id);
                    }

                    // Tasks are read only after all buckets so the bucket map is complete; their
                    // return values are not used here.
                    foreach (var taskId in importPlan.TaskIds)
                    {
                        this.ReadTeamPlanTaskFromDatabase(taskId, planId, indexedBuckets, taskDbAccess);
                    }

                    // The tab is added last and is keyed in metadata by the exported id, not by
                    // the plan id.
                    this.AddTeamPlanTab(groupId, plan, importPlan.ChannelName);
                }
                catch (Exception e)
                {
                    Logger.Error(e, StringTable.GetString(-1728287824), groupId, documentTitle);
                }
                finally
                {
                    // Runs on success, skip and failure alike, so entries queued before an error
                    // are still written; clearing afterwards stops them being sent again with the
                    // next id.
                    this._teamsMetadataManager.UpdateMetadata(
                    this._metadataIdPlans,
                    this._plans_metadataEntriestoBeAdded,
                    false);

                    this._plans_metadataEntriestoBeAdded.Clear();
                }
            }
        }

        /// <summary>
        /// Sends plan details only when the stored record's details differ from those of the import
        /// record, passing the ETag read from planDetails to the update.
        /// </summary>
        private void AddTeamPlanDetails(
            InternalTeamPlan iTeamPlan,
            InternalTeamPlan iImportTeamPlan,
            string planId,
            PlannerPlanDetails planDetails)
        {
            // Upload the teamPlan
            if (!iTeamPlan.Details.Equals(iImportTeamPlan.Details))
            {
                var details = this._teamPlanBuilder.BuildTeamPlanDetailsImport(iTeamPlan.Details);

                this._graphServiceWriter.UpdateTeamPlanDetails(planId, details, EtagHelper.GetEtag(planDetails));
            }
        }

        /// <summary>
        /// Adds a Planner tab for the plan to the destination channel of the given name and queues
        /// a metadata entry from the exported id to the new tab id. A null plan, an empty id or
        /// channel name, an existing Tab entry for the id, or a missing channel each return after a
        /// log line with no Graph write, and exceptions are logged with nothing queued.
        /// </summary>
        private void AddTeamPlanTab(string groupId, PlannerPlan plan, string channelName)
        {
            try
            {
                if (plan is null)
                {
                    Logger.Warn(StringTable.GetString(-1728287221), channelName, StringTable.GetString(-1728286726));
                    return;
                }

                if (string.IsNullOrEmpty(groupId))
                {
                    Logger.Warn(StringTable.GetString(-1728286737), channelName, StringTable.GetString(-1728286895));
                    return;
                }

                if (string.IsNullOrEmpty(channelName))
                {
                    Logger.Warn(StringTable.GetString(-1728286737), channelName, StringTable.GetString(-1728291685));
                    return;
                }

                // Check if it was created by this tool before
                var sourceItemId = this.GetTeamPlanBucketDestinationId(groupId, TeamMetadataItemType.Tab);
                // A non-empty destination id means a Tab entry for this id is already stored, so
                // no second tab is added.
                if (!string.IsNullOrEmpty(sourceItemId))
                {
                    Logger.Trace(StringTable.GetString(-1728286911), sourceItemId, groupId);
                    return;
                }

                Logger.Trace(StringTable.GetString(-1728286931), channelName);

                // Get the channel
                var channel = this._graphServiceReader.GetChannelByName(this._destinationGroupId, channelName);
                // The channel is looked up by name in the destination group; a channel with no Id
                // counts as missing.
                if (channel is null || string.IsNullOrEmpty(channel.Id))
                {
                    Logger.Warn(StringTable.GetString(-1728287503), channelName);
                    return;
                }

                // Add the tab to the channel
                var tabDefinition = this._teamPlanBuilder.BuildTeamPlanTabImport(
                    this._configurationResolver.Domain,
                    plan.Id,
                    plan.Title);

                var tab = this._graphServiceWriter.AddTeamChannelTab(tabDefinition, this._destinationGroupId, channel.Id);

                // Queued only after AddTeamChannelTab returns; if that call throws, no entry is
                // added.
                this._plans_metadataEntriestoBeAdded.Add(new TeamMetadataEntry()
                {
                    TeamMetadataSourceId = groupId,
                    TeamMetadataDestinationId = tab.Id,
                    TeamMetadataItemType = TeamMetadataItemType.Tab
                });
            }
            catch (Exception e)
            {
                Logger.Error(e, StringTable.GetString(-1728287652));
            }
        }

        /// <summary> Gets the destination id recorded for a source item. </summary>
        /// <param name="sourceItemId"> The source item id. </param>
        /// <returns> The destination id, or empty when not recorded. </returns>
        private string GetTeamPlanBucketDestinationId(string sourceItemId, TeamMetadataItemType itemType)
        {
            var metaDataItemType = itemType;
            var sourceId = sourceItemId;
            var destinationItemId = string.Empty;

            // The first entry matching both type and source id wins; with none, the empty string
            // is returned, which callers read as not yet created.
            var entry = this._plansMetadataItems.FirstOrDefault(
                x => x.TeamMetadataItemType == metaDataItemType && x.TeamMetadataSourceId == sourceId);

            if (entry != null)
            {
                destinationItemId = entry.TeamMetadataDestinationId;
            }

            Logger.Trace(StringTable.GetString(-1728289712), destinationItemId, sourceId, metaDataItemType);

            return destinationItemId;
        }
    }
}
