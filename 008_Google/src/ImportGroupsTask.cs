using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Google.GData.Client;
using Google.GData.Contacts;
using Newtonsoft.Json;

/// <summary>Imports contact groups for GMail.</summary>
internal sealed class ImportGroupsTask : GMailServiceBase
{
    /// <summary>Logger instance.</summary>
    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("GmailImporterService");

    /// <summary>Gets the address of the user.</summary>
    private readonly string _userAddress;

    /// <summary>Initializes a new instance of the <see cref="ImportGroupsTask"/> class.</summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="migrationConfiguration">The user configuration.</param>
    /// <param name="contactsClient">The contacts client.</param>
    public ImportGroupsTask(
        Configuration configuration,
        UserConfiguration migrationConfiguration,
        ContactsClient contactsClient) : base(configuration)
    {
        this.ContextName = migrationConfiguration.ImportName;
        this.GMailService = contactsClient;
        this._userAddress = GoogleAddressUtil.GetEmail(migrationConfiguration, configuration, Direction.Import);
    }

    /// <summary>Gets the label ids that already exist for the user.</summary>
    /// <returns>The label ids.</returns>
    private List<string> GetLabelById()
    {
        // Create a URI to query the groups API.
        var feedUri =
            new Uri(
                $"{this.Config.HttpScheme}://www.google.com/m8/feeds/groups/{this._userAddress}/full");

        var groupQuery = new GroupsQuery { Uri = feedUri };
        logger.Debug("Retrieving labels for import.");
        var groupFeed = (GroupsFeed)this.QueryFeed(groupQuery);
        logger.Debug("Retrieved labels for import.");

        return this.GetExtensionValues(groupFeed, ContactGroupMapper.ExtendedPropertyName);
    }

    /// <summary>Import groups.</summary>
    /// <param name="stats">The statistics.</param>
    public void ImportGroups(UserStatistics stats)
    {
        logger.Debug("Importing Groups");

        // Get list of user contact groups (using the Contacts API)
        var labelIds = this.GetLabelById();
        var groupStore = DbAccessFactory.Create(this.Config, typeof(InternalGroup), this.ContextName, true, false);

        var entries = groupStore.GetEntries(ProcessingConstants.READY, this.ContextName);
        var resultList = new List<ContactGroupMapper>();
        for (var i = 0; i < entries.Length; i++)
        {
            var group = new InternalGroup(this.Config, this.ContextName);
            if (group.Load(entries[i].Id))
            {
                logger.Debug("Processing group: " + JsonConvert.SerializeObject(group));

                // A group is skipped when its id is already stored as an extended property on an
                // existing target group, or when it carries a system group name; either way it is
                // counted as a success with code 201 rather than re-created.
                if (labelIds.Contains(group.Id) || !string.IsNullOrEmpty(group.SystemGroup))
                {
                    // That group can be skipped for now
                    stats.GroupImportSuccess++;
                    var itemResult =
                        new ItemResultImport(this.Config, this.ContextName)
                        {
                            Id = group.Id,
                            DetailedType = MessageType.Group.ToString(),
                            UserId = this.ContextName,
                            Code = 201,
                            Details = $"Group {group.Id} already exists",
                            Reason = "Already exists."
                        };
                    itemResult.Save(true);
                    // The local copy is removed only when local data is not retained, so a skipped
                    // group is not picked up again on the next run.
                    if (!this.Config.RetainLocalData)
                    {
                        groupStore.Delete(group.Id);
                    }
                }
                else
                {
                    var parsedGroup = ContactGroupMapper.ToGroupEntry(group);
                    resultList.Add(parsedGroup);
                    // Groups are sent in batches of ten; with 23 new groups this submits 10, 10
                    // and then the final 3 after the loop.
                    if (resultList.Count == 10)
                    {
                        // Write a batch of groups
                        var subTotal = resultList.ToArray();
                        this.SubmitGroupsResults(
                            subTotal,
                            groupStore,
                            stats,
                            this._userAddress);
                        // A fresh list is needed because the submitted array must not change while
                        // retries reload entries by id.
                        resultList = new List<ContactGroupMapper>();
                    }
                }
            }
        }

        // Sends the remainder smaller than a full batch; without this the last up to nine groups
        // would never be submitted.
        if (resultList.Count > 0)
        {
            var subTotal = resultList.ToArray();
            this.SubmitGroupsResults(
                subTotal,
                groupStore,
                stats,
                this._userAddress);
        }

        // Waits 15 seconds after any work so the server can settle before later steps read the
        // groups; skipped when nothing was ready.
        if (entries.Length > 0)
        {
            // Give server a chance
            System.Threading.Thread.CurrentThread.Join(
                15000);
        }
    }

    /// <summary>
    /// Loads a set of Internal Groups and makes into a list of group entries.
    /// </summary>
    /// <param name="ids">The array of original Internal Group Ids.</param>
    /// <returns>A list of group entries.</returns>
    private List<IEntryHolder> LoadInternalGroups(List<string> ids)
    {
        var entries = new List<IEntryHolder>();

        foreach (var id in ids)
        {
            var group = new InternalGroup(this.Config, this.ContextName);
            // Ids that no longer load are dropped silently, so the retry batch can be shorter than
            // the list of failed ids.
            if (group.Load(id))
            {
                // Creating a new set of entries for the retries
                // to avoid issues if they are submitted twice.
                var newEntry = ContactGroupMapper.ToGroupEntry(group);
                entries.Add(newEntry);
            }
        }

        return entries;
    }

    /// <summary>Processes the failed entries.</summary>
    /// <param name="idsToRetry">The ids to retry.</param>
    /// <param name="groupStore">The group store.</param>
    /// <param name="stats">The statistics.</param>
    /// <param name="userAddress">The user address.</param>
    private void ProcessFailedEntries(
        List<string> idsToRetry,
        IDbAccess groupStore,
        UserStatistics stats,
        string userAddress)
    {
        var groups = this.LoadInternalGroups(idsToRetry);

        // Wait before retrying.
        this.WaitBeforeRetry();

        this.SubmitGroupsResults(
            groups.ToArray(),
            groupStore,
            stats,
            userAddress);
    }

    /// <summary>Submit a batch of changed labels.</summary>
    /// <param name="groups">The entries to submit.</param>
    /// <param name="groupStore">Where to put the data.</param>
    /// <param name="stats">A structure to record statistics.</param>
    /// <param name="userAddress">The user account.</param>
    private void SubmitGroupsResults(
        IEntryHolder[] groups,
        IDbAccess groupStore,
        UserStatistics stats,
        string userAddress)
    {
        logger.Debug($"Preparing to process {groups.Length} number of user groups.");
        BatchResult[] batchResults = null;

        // The alternate path inserts groups one at a time instead of as a single batch request,
        // but yields the same per-entry result array.
        if (this.Config.UseAlternateContactImport)
        {
            batchResults = this.SubmitAlternateGroupBatch(
                groups,
                $"{this.Config.HttpScheme}://www.google.com/m8/feeds/groups/{userAddress}/full");
        }
        else
        {
            batchResults = this.BatchByUri(
                groups,
                $"{this.Config.HttpScheme}://www.google.com/m8/feeds/groups/{userAddress}/full");
        }

        // Free memory
        MemoryUtils.FlushMemory(true);

        // A list to be retried.
        var idsToRetry = ItemResultsHelper.ProcessResults(
            this.Config,
            groupStore,
            stats,
            batchResults,
            MessageType.Group,
            this.ContextName);

        // Has new items to process.
        if (idsToRetry.Count > 0)
        {
            // Retries are bounded by the configured count; once the attempt counter reaches it the
            // whole import is aborted with a BatchException.
            if (this.RetryAttempt > this.Config.GMailRetryCount - 1)
            {
                logger.Warn(
                    "GMailImporter._Groups failed due to inner connection retries.");
                throw new BatchException(
                    $"{nameof(ImportGroupsTask)}.{nameof(this.ImportGroups)} Failed due to too many inner errors.");
            }

            // Retrying recurses through SubmitGroupsResults, so each failed subset is reloaded,
            // delayed and submitted again until it succeeds or the limit is hit.
            this.ProcessFailedEntries(
                idsToRetry,
                groupStore,
                stats,
                userAddress);
        }
        else
        {
            // A fully successful batch resets the attempt counter so later batches start with a
            // full retry budget.
            this.RetryAttempt = 1;
        }
    }

    private BatchResult[] SubmitAlternateGroupBatch(
        IEnumerable<IEntryHolder> groups,
        string urlText)
    {
        BatchResult result;

        var resultList = new List<BatchResult>();
        foreach (var group in groups)
        {
            // The result carries the entry's batch id so ProcessResults can match it to the stored
            // group.
            result = new BatchResult { Id = group.GetEntry().BatchData.Id };
            try
            {
                var feedUri = new Uri(urlText);
                this.InsertEntry(feedUri, group.GetEntry());
                result.Code = 200;
                result.Reason = "Imported Okay";
            }
            catch (GDataRequestException ge)
            {
                if (ge.InnerException != null)
                {
                    // When the request failed with an inner error, the response body is parsed for
                    // a detailed code and reason; a 500 is used if parsing yields nothing.
                    result = ParseBatchResult(ge.InnerException.Message, ge.ResponseString);
                    if (result == null)
                    {
                        result =
                            new BatchResult
                                {
                                    Id = group.GetEntry().BatchData.Id,
                                    Code = 500,
                                    Reason = ge.Message
                                };
                    }

                    // The parsed result may not carry this entry's batch id, so it is forced back
                    // to it.
                    result.Id = group.GetEntry().BatchData.Id;
                }
                else
                {
                    result.Code = 500;
                    result.Reason = ge.Message;
                }
            }

            resultList.Add(result);
        }

        return resultList.ToArray();
    }
}
