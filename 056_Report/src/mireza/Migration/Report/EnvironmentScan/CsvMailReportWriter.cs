/*
 * Writes the results of a mail scan as up to two CSV files in a given folder: a per-user summary
 * and a list of scan errors. GenerateReports builds one summary row per user and writes it with a
 * class map chosen by the showAdditionalInformation flag. It then flattens every user's error
 * strings into ScanError rows for the second file. It returns the names of the files actually
 * written, so the caller gets an empty list when there was nothing to report or when writing
 * failed before the first file was done.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.EnvironmentScan.Report;
using CsvHelper;
using NLog;

namespace mireza.Migration.Report.EnvironmentScan
{
  /// <summary>
  /// Holds no state apart from its logger, so one instance can be reused across calls.
  /// </summary>
  public class CsvMailReportWriter : ICsvMailReportWriter
  {
    private readonly Logger _log = LogManager.GetLogger(typeof(CsvMailReportWriter).FullName);

    public CsvMailReportWriter()
    {
    }

    public List<string> GenerateReports(MailScanResults results, string outputFolder,
      bool showAdditionalInformation)
    {
      var reportTypes = new List<string>();
      try
      {
        _log.Debug("Creating Mail CSV Report");
        // A user is left out of the summary only when they have errors and no emails; a null error
        // list counts as no errors. For example, 0 emails with 2 errors is dropped here but still
        // reaches the errors file, while 5 emails with 2 errors appears in both.
        var preparedResult = results.UserEmails
          .Where(a => a.Value.TotalEmails > 0 || (a.Value.Errors?.Count ?? 0) == 0)
          .Select(a => new MailReportScanUnit()
          {
            Name = a.Value.User,
            AverageSize = StringUtil.StrFormatByteSizeCustom(a.Value.AverageSize, 2),
            TotalSize = StringUtil.StrFormatByteSizeCustom(a.Value.TotalSize, 2),
            TotalAttachmentSize = StringUtil.StrFormatByteSizeCustom(a.Value.TotalAttachmentSize, 2),
            FoldersUnderInbox = a.Value.FoldersUnderInbox,
            LabelsOrFolders = a.Value.LabelsOrFolders.Count,
            MultipleLabelsOrFolders = a.Value.MultipleLabelsOrFolders,
            NewestItem = a.Value.NewestItem?.ToString("s"),
            OldestItem = a.Value.OldestItem?.ToString("s"),
            ReservedLabelsOrFolders = a.Value.ReservedLabelsOrFolders,
            SharedLabelsOrFolders = a.Value.SharedLabelsOrFolders,
            TotalArchived = a.Value.Archived,
            TotalEncrypted = a.Value.Encrypted,
            TotalEmails = a.Value.TotalEmails,
            MailboxType = a.Value.MailboxType,
            HasArchiveMailbox = a.Value.HasArchiveMailbox
          }).ToList();

        // When every user was filtered out, no summary file is created, not even one with only
        // headers.
        if (preparedResult.Count > 0)
        {
          var userEmailReportPath =
            Path.Combine(outputFolder, FileProcessingConstants.MailScanReportFilename);
          _log.Debug($"Path {userEmailReportPath} Obj size:{preparedResult.Count}");

          // FileMode.Create overwrites a report left in the same folder by an earlier run.
          using (var contentStream = new FileStream(userEmailReportPath,
            FileMode.Create, FileAccess.ReadWrite))
            using (var streamWriter = new StreamWriter(contentStream, Encoding.UTF8))
            using (var csv = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, false))
            {
              // The mapping instance receives the flag, so the set of columns depends on
              // showAdditionalInformation.
              csv.Configuration.RegisterClassMap(new MailReportScanUnitCsvMapping(showAdditionalInformation));
              csv.WriteRecords(preparedResult);
            }

          reportTypes.Add(FileProcessingConstants.MailScanReportFilename);

          _log.Debug($"Created {FileProcessingConstants.MailScanReportFilename}");
        }

        var errors = new List<ScanError>();
        // Each error string becomes its own row tagged with the user's name; users with a null or
        // empty error list add nothing.
        results.UserEmails
          .Where(a => a.Value.Errors?.Count > 0).Select(a =>
            a.Value.Errors.Select(s => new ScanError(a.Value.User, s))).ToList().ForEach(e =>
            errors.AddRange(e));

        if (errors.Count > 0)
        {
          var errosFile = Path.Combine(outputFolder, FileProcessingConstants.ScanErrorsReportFilename);
          _log.Debug($"Path {errosFile} Obj size:{errors.Count}");
          using (var contentStream = new FileStream(errosFile, FileMode.Create,
            FileAccess.ReadWrite))
            using (var streamWriter = new StreamWriter(contentStream, Encoding.UTF8))
            using (var csv = new CsvWriter(streamWriter, CultureInfo.InvariantCulture, false))
            {
              csv.Configuration.RegisterClassMap<ScanErrorCsvMapping>();
              csv.WriteRecords(errors);
            }

          reportTypes.Add(FileProcessingConstants.ScanErrorsReportFilename);
          _log.Debug($"Created {FileProcessingConstants.ScanErrorsReportFilename}");
        }

        _log.Debug("Finished Mail CSV Report");
      }
      catch (Exception ex)
      {
        // Failures are logged and not rethrown; files written before the failure stay on disk and
        // stay in the returned list.
        _log.Error(ex, "Creating Mail CSV Report failed");
      }

      return reportTypes;
    }
  }
}
