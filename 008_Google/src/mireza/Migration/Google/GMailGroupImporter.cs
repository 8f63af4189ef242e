/*
 * Pushes a user's locally stored contact groups to Google Contacts. ProcessGroups reads the
 * server's existing group IDs through ListContactGroups and then walks the stored InternalGroup
 * records. Groups already on the server, or marked as system groups, are recorded as successes
 * without being sent. The rest are collected into batches of ten for SendBatchGroups, which posts
 * them and resends failed IDs through RetryErrorItems after a back-off wait. The shared
 * _backoffRetryCount decides when retrying stops with an exception, and it is reset to 1 after a
 * batch with no failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Common;
using mireza.Migration.Core;
using Google.GData.Contacts;
using Newtonsoft.Json;

namespace mireza.Migration.Google
{
  /// <summary>
  /// Handles import of contact groups.
  /// </summary>
  internal class GMailGroupImporter : GMailBase
  {
    /// <summary>
    /// Address of the importing user, resolved once in the constructor; it is the user segment of
    /// every groups feed URL built here, directly or passed down as a parameter.
    /// </summary>
    private string _currentUserEmail;
    private static readonly NLog.Logger Log = NLog.LogManager.GetLogger("GMailGroupImporter");

    /// <summary>
    /// Initializes a new instance of the <see cref="GMailGroupImporter"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="userInfo">The user info.</param>
    /// <param name="service">The service.</param>
    public GMailGroupImporter(Configuration configuration, UserConfiguration userInfo, GMailContactsService service) :
      base(configuration)
    {
      _userId = userInfo.ImportName;
      _service = service;
      _currentUserEmail = GoogleAddressUtil.GetEmail(userInfo, configuration, Enums.Direction.Import);
    }

    /// <summary>
    /// Lists contact groups for the user.
    /// </summary>
    /// <returns>A list of the contact groups IDs.</returns>
    private List<string> ListContactGroups()
    {
      // Get the user's Contacts Groups.
      var groupsQuery = new GroupsQuery
      {
        Uri = new Uri(string.Format("{0}://www.google.com/m8/feeds/groups/{1}/full/", _configuration.HttpScheme, _currentUserEmail))
      };

      Log.Debug("Querying contact groups...");
      var groupsFeed = (GroupsFeed)MakeQuery(groupsQuery);
      Log.Debug("Contacts groups queried.");
      // ReadQuery reduces the feed to group IDs using GMailContactGroup.EXTENSION_ID;
      // ProcessGroups checks stored group IDs against this list to skip groups that already exist.
      return ReadQuery(groupsFeed, GMailContactGroup.EXTENSION_ID);
    }

    /// <summary>
    /// Processes the contact groups for one user.
    /// </summary>
    /// <param name="statistics">The user Statistics.</param>
    public void ProcessGroups(UserStatistics statistics)
    {
      Log.Debug("Processing groups import...");

      var existingGroups = ListContactGroups();
      List<GMailContactGroup> groups;

      var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalGroup), _userId, true, false);
      // Get the local stored contacts
      var items = dbAccess.GetEntries("UserId", _userId);
      InternalGroup importItem;
      groups = new List<GMailContactGroup>();
      for (var i = 0; i < items.Length; i++)
      {
        importItem = new InternalGroup(_configuration, _userId);

        // Records that fail to load are skipped with no result record and no statistic.
        if (!importItem.Load(items[i].Id)) continue;
        Log.Debug(Resources.ContactGroupImportJsonMessage + JsonConvert.SerializeObject(importItem));

        GMailContactGroup group;

        // A stored group is not sent when its ID is already among the server groups or when
        // SystemGroup is set; both cases count as an import success.
        if (existingGroups.Contains(importItem.Id) || !string.IsNullOrEmpty(importItem.SystemGroup))
        {
          statistics.GroupImportSuccess++;

          // The saved result uses code 201 with reason IMPORT_COUNT, so the skipped group is
          // reported as already present rather than as failed.
          var resultItem = new ItemResultImport(_configuration, _userId)
          {
            Id = importItem.Id,
            DetailedType = Core.MessageType.Group.ToString(),
            UserId = _userId,
            Code = 201,
            Details = string.Format("contact with key {0} already exists", importItem.Id),
            Reason = "IMPORT_COUNT"
          };

          resultItem.Save(true);

          // Unless RetainLocalData is set, the local record is removed, since this group needs no
          // further work.
          if (!_configuration.RetainLocalData)
          {
            dbAccess.Delete(importItem.Id);
          }
        }
        else
        {
          group = GMailContactGroup.CreateGroup(importItem);

          groups.Add(group);
          // Batches are capped at ten groups; for example, 23 new groups go out as 10, then 10,
          // then 3 in the send after the loop.
          if (groups.Count == 10)
          {
            // Execute batch import of groups
            var mailItems = groups.ToArray();
            SendBatchGroups(mailItems, dbAccess, statistics, _currentUserEmail);
            groups = new List<GMailContactGroup>();
          }
        }
      }

      // Sends the remainder that did not fill a batch of ten.
      if (groups.Count > 0)
      {
        var mailItems = groups.ToArray();
        SendBatchGroups(mailItems, dbAccess, statistics, _currentUserEmail);
      }

      if (items.Length > 0)
      {
        // Joining the current thread on itself cannot finish early, so this blocks for 15 seconds
        // whenever at least one record was stored, even if nothing was sent.
        Thread.CurrentThread.Join(15000);
      }
    }

    /// <summary>
    /// Rebuilds sendable groups from stored IDs; IDs whose record no longer loads are dropped, so a
    /// retry can hold fewer groups than failed.
    /// </summary>
    private List<IGMailItem> CreateGroupEntries(List<string> ids)
    {
      var entryList = new List<IGMailItem>();
      foreach (var id in ids)
      {
        var importItem = new InternalGroup(_configuration, _userId);

        if (importItem.Load(id))
        {
          var group = GMailContactGroup.CreateGroup(importItem);
          entryList.Add(group);
        }
      }

      return entryList;
    }

    private void RetryErrorItems(List<string> ids, IDbAccess dbAccess, UserStatistics statistics,
      string currentUserEmail)
    {
      var entryList = CreateGroupEntries(ids);

      // BackoffWait runs before the resend; SendBatchGroups then handles the retry results and may
      // recurse again.
      BackoffWait();

      SendBatchGroups(entryList.ToArray(), dbAccess, statistics, currentUserEmail);
    }

    private void SendBatchGroups(IGMailItem[] entries, IDbAccess dbAccess, UserStatistics statistics,
      string currentUserEmail)
    {
      Log.Debug($"Sending batch request of: {entries.Length}");
      BatchResult[] results = null;
      if (_configuration.UseAlternateContactImport)
      {
        // Alternate mode inserts each group with its own request instead of one batch request, but
        // returns results in the same BatchResult form.
        results = ProcessAlternateBatch(entries, $"{_configuration.HttpScheme}://www.google.com/m8/feeds/groups/{currentUserEmail }/full/");
      }
      else
      {
        results = SendBatch(entries, $"{_configuration.HttpScheme}://www.google.com/m8/feeds/groups/{currentUserEmail}/full/");
      }

      MemoryUtils.FlushMemory(true);

      // ProcessResults turns the results into stored outcomes and statistics and returns the IDs
      // that failed.
      var failList = ItemResultsHelper.ProcessResults(_configuration, dbAccess, statistics, results,
        MessageType.Group, _userId);
      if (failList.Count > 0)
      {
        // Retrying stops with GoogleImporterException once _backoffRetryCount reaches
        // GMailRetryCount; with GMailRetryCount 3, a count of 3 throws while 2 still retries.
        if (_backoffRetryCount > _configuration.GMailRetryCount - 1)
        {
          Log.Warn(Resources.MaxRetryCount);
          throw new GoogleImporterException(string.Format(Resources.GoogleImporterMaxRetriesReached));
        }

        RetryErrorItems(failList, dbAccess, statistics, currentUserEmail);
      }
      else
      {
        // A batch with no failures resets the counter, so earlier retries do not count against
        // later batches.
        _backoffRetryCount = 1;
      }
    }

    private BatchResult[] ProcessAlternateBatch(IEnumerable<IGMailItem> items, string url)
    {
      var results = new List<BatchResult>();

      foreach (var item in items)
      {
        var result = new BatchResult { Id = item.Entry.BatchData.Id };
        try
        {
          // Only GDataRequestException is turned into a result; any other exception leaves this
          // method, and the remaining items are not sent.
          MakeInsert(new Uri(url), item.Entry);
          result.Code = 200;
          result.Reason = "OK";
        }
        catch (global::Google.GData.Client.GDataRequestException ex)
        {
          if (ex.InnerException != null)
          {
            // ProcessExceptionMessage derives a result from the inner message and the response
            // body; a null result becomes code 500 with the exception message, and either way the
            // ID is set back to the entry's batch ID.
            result = ProcessExceptionMessage(ex.InnerException.Message, ex.ResponseString);

            if (result == null)
            {
              result = new BatchResult { Id = item.Entry.BatchData.Id, Code = 500, Reason = ex.Message };
            }
            result.Id = item.Entry.BatchData.Id;
          }
          else
          {
            result.Code = 500;
            result.Reason = ex.Message;
          }
        }

        results.Add(result);
      }

      return results.ToArray();
    }
  }
}
