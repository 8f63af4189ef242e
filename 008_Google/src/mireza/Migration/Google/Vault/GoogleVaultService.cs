/*
 * Wraps the Google Vault v1 API for matters, mail holds and exports behind IGoogleVaultService.
 * The constructor builds one VaultService through GoogleServiceFactory and keeps the
 * Configuration, which every request passes to ExecuteWithRetry. Each operation checks its
 * arguments with ThrowIf, builds the request body and executes it. Most operations catch any
 * exception, log a warning naming the ids involved and rethrow it, so callers still see the
 * failure. Holds and exports are addressed by the id of a matter, as returned on the Matter from
 * CreateMatter, together with their own ids.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using Google.Apis.Vault.v1;
using Google.Apis.Vault.v1.Data;
using Task = System.Threading.Tasks.Task;


namespace mireza.Migration.Google.Vault
{
  public class GoogleVaultService : IGoogleVaultService
  {
    /// <summary>
    /// Built once in the constructor and shared by every call; no method replaces it.
    /// </summary>
    private readonly VaultService _service;
    private readonly Configuration _configuration;
    private static readonly NLog.Logger _log = NLog.LogManager.GetLogger("VaultService");

    /// <summary>
    /// Fails fast on a null configuration or an empty email before any service is built; email and
    /// isExport go unchanged to the factory's Vault method.
    /// </summary>
    public GoogleVaultService(Configuration configuration, string email, bool isExport)
    {
      ThrowIf.Argument.IsNull(configuration, nameof(configuration));
      ThrowIf.Argument.IsEmpty(email, nameof(email));
      _configuration = configuration;

      var factory = new GoogleServiceFactory(configuration);
      _service = factory.Vault(email, isExport);
    }

    /// <summary>
    /// Lists matters and discards the result; nothing is caught here, so any failure propagates to
    /// the caller as the outcome of the check.
    /// </summary>
    public void TestConnection()
    {
      _service.Matters.List().ExecuteWithRetry(_configuration);
    }

    /// <summary>
    /// Both name and description must be non-empty; the Matter sent back by the API is returned to
    /// the caller.
    /// </summary>
    public Matter CreateMatter(string name, string description)
    {
      ThrowIf.Argument.IsEmpty(name, nameof(name));
      ThrowIf.Argument.IsEmpty(description, nameof(description));

      var matterBody = new Matter
      {
        Name = name,
        Description = description
      };

      try
      {
        return _service.Matters.Create(matterBody).ExecuteWithRetry(_configuration);
      }
      catch (Exception ex)
      {
        _log.Warn($"Couldn't create matter \"{name}\": {ex}");
        // A bare throw rethrows the original exception with its stack trace intact after logging;
        // the other catch blocks in this class follow the same pattern.
        throw;
      }
    }

    public Matter CloseMatter(string matterId)
    {
      ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));

      try
      {
        // Close takes an empty CloseMatterRequest body; the response wraps the matter, so only its
        // Matter property is returned.
        return _service.Matters.Close(new CloseMatterRequest(), matterId).ExecuteWithRetry(_configuration).Matter;
      }
      catch (Exception ex)
      {
        _log.Warn($"Couldn't close matter \"{matterId}\": {ex}");
        throw;
      }
    }

    public Matter DeleteMatter(string matterId)
    {
      ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));

      try
      {
        return _service.Matters.Delete(matterId).ExecuteWithRetry(_configuration);
      }
      catch (Exception ex)
      {
        _log.Warn($"Couldn't delete matter \"{matterId}\": {ex}");
        throw;
      }
    }

    /// <summary>
    /// term is not validated and may pass through empty; the hold covers exactly one account, and
    /// the two dates bound its mail query.
    /// </summary>
    public Hold CreateMailHold(string matterId, string account, string name, string corpus, string term, DateTime startDate, DateTime endDate)
    {
      ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
      ThrowIf.Argument.IsEmpty(account, nameof(account));
      ThrowIf.Argument.IsEmpty(name, nameof(name));
      ThrowIf.Argument.IsEmpty(corpus, nameof(corpus));

      var mailQuery = new HeldMailQuery()
      {
        Terms = term,
        StartTime = startDate,
        EndTime = endDate
      };

      var holdBody = new Hold()
      { 
        Name = name,
        Corpus = corpus,
        Accounts = new List<HeldAccount>() {  new HeldAccount() { AccountId = account} },
        Query = new CorpusQuery()
        {
          MailQuery = mailQuery
        }
      };

      try
      {
        return _service.Matters.Holds.Create(holdBody, matterId).ExecuteWithRetry(_configuration);
      }
      catch (Exception ex)
      {
        _log.Warn($"Couldn't create mail hold \"{matterId}\": {ex}");
        throw;
      }
    }

    /// <summary>
    /// Both ids are required; nothing is returned, so success shows only as the absence of an
    /// exception.
    /// </summary>
    public void DeleteHold(string matterId, string holdId)
    {
      ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
      ThrowIf.Argument.IsEmpty(holdId, nameof(holdId));

      try
      {
        _service.Matters.Holds.Delete(matterId, holdId).ExecuteWithRetry(_configuration);
      }
      catch (Exception ex)
      {
        _log.Warn($"Couldn't delete hold \"{holdId}\" of matter {matterId}: {ex}");
        throw;
      }
    }

    /// <summary>
    /// Fetches the Export resource for the given ids, such as one whose id came from CreateExport.
    /// </summary>
    public Export GetExport(string matterId, string exportId)
    {
      ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
      ThrowIf.Argument.IsEmpty(exportId, nameof(exportId));

      try
      {
        return _service.Matters.Exports.Get(matterId, exportId).ExecuteWithRetry(_configuration);
      }
      catch (Exception ex)
      {
        _log.Warn($"Couldn't get operation \"{exportId}\" of matter {matterId}: {ex}");
        throw;
      }
    }

    /// <summary>
    /// Builds a mail export for a single account from the query object and returns the new export's
    /// id, or null if the API returned no result object.
    /// </summary>
    public string CreateExport(string matterId, VaultExportSearchQuery vaultExportSearchQuery)
    {
      ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
      ThrowIf.Argument.IsNull(vaultExportSearchQuery, nameof(vaultExportSearchQuery));

      string ret = null;

      try
      {
        // The account restriction holds exactly one email, the query's Account.
        var accountInfo = new AccountInfo()
        {
            Emails = new List<string>() { vaultExportSearchQuery.Account }
        };

        // Mail options carry a fixed export format value; no other export options are set.
        var exportFormat = new MailExportOptions()
        {
            ExportFormat = "EXPORT_FORMAT"
        };

        // EndTime stays null when the query has no EndDate, leaving the search open-ended.
        var query = new Query()
        {
            Corpus = vaultExportSearchQuery.Corpus,
            DataScope = vaultExportSearchQuery.DataScope,
            SearchMethod = vaultExportSearchQuery.SearchMethod,
            AccountInfo = accountInfo,
            Terms = vaultExportSearchQuery.SearchTerm,
            StartTime = vaultExportSearchQuery.StartDate,
            EndTime = vaultExportSearchQuery.EndDate == null ? (DateTime?)null : vaultExportSearchQuery.EndDate
        };

        // The name joins scope, start ticks, end ticks and term with underscores; with no EndDate
        // the end part is empty, so scope S, start ticks 100, no end and term t give S_100__t.
        var exportName = $"{vaultExportSearchQuery.DataScope}_{vaultExportSearchQuery.StartDate.Ticks}_{(vaultExportSearchQuery.EndDate == null ? string.Empty : vaultExportSearchQuery.EndDate.Value.Ticks.ToString())}_{vaultExportSearchQuery.SearchTerm}";

        var exportBody = new Export()
        {
            MatterId = matterId,
            Name = exportName,
            Query = query,
            ExportOptions = new ExportOptions()
            {
                MailOptions = exportFormat
            }
        };

        var exportResult = _service.Matters.Exports.Create(exportBody, matterId).ExecuteWithRetry(_configuration);

        // A null result leaves ret null instead of throwing.
        if (exportResult != null)
        {
            ret = exportResult.Id;
        }
      }
      catch (Exception ex)
      {
        _log.Warn($"Couldn't create export for matter \"{matterId}\": {ex}");
        throw;
      }

      return ret;
    }

    /// <summary>
    /// Removes an export by matter id and export id; errors are logged and rethrown like the other
    /// calls.
    /// </summary>
    public void DeleteExport(string matterId, string exportId)
    {
      ThrowIf.Argument.IsEmpty(matterId, nameof(matterId));
      ThrowIf.Argument.IsEmpty(exportId, nameof(exportId));

      try
      {
        _service.Matters.Exports.Delete(matterId, exportId).ExecuteWithRetry(_configuration);
      }
      catch (Exception ex)
      {
        _log.Warn($"Couldn't get operation \"{exportId}\" of matter {matterId}: {ex}");
        throw;
      }
    }


  }
}
