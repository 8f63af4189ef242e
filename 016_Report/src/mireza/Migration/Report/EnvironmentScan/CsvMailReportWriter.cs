/*
 * Writes the results of a mail scan as CSV files into an output folder: one row per user in the
 * main report and one row per scan error in an error report. Each file is written only when it has
 * rows, and writing it replaces any existing file of that name. Its file name, not the full path,
 * is then added to the returned list. Any exception is logged and not rethrown, so the caller gets
 * the names of the files finished before the failure.
 */
using CsvHelper;
using CsvHelper.Configuration;
using mireza.Common;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.CsvMapping;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Report.EnvironmentScan
{
    public class CsvMailReportWriter : ICsvMailReportWriter
    {
        private readonly NLog.Logger Logger = NLog.LogManager.GetLogger(nameof(CsvMailReportWriter));

        public CsvMailReportWriter()
        {
        }

        public List<string> GenerateReports(MailScanResults results, string outputFolder)
        {
            var reports = new List<string>();
            try
            {
                Logger.Debug($"Creating {nameof(MailReportScanUnit)}");
                // A user is kept if they have at least one email or no errors, so a user with zero
                // emails and some errors appears only in the error report.
                var unitsToWrite = results.UserEmails.Where(m => m.Value.TotalEmails.Value > 0 || m.Value.Errors.IsEmpty).Select(m => new MailReportScanUnit()
                {
                    Name = m.Value.User,
                    AverageSize = StringUtil.StrFormatByteSizeCustom(m.Value.AverageSize, 2),
                    NewestItem = m.Value.NewestItem.Value?.ToString("yyyy-MM-dd"),
                    OldestItem = m.Value.OldestItem.Value?.ToString("yyyy-MM-dd"),
                    TotalSize = StringUtil.StrFormatByteSizeCustom(m.Value.TotalSize.Value, 2),
                    ReservedLabelsOrFolders = m.Value.ReservedLabelsOrFolders,
                    SharedLabelsOrFolders = m.Value.SharedLabelsOrFolders,
                    TotalArchived = m.Value.Archived.Value,
                    TotalEncrypted = m.Value.Encrypted.Value,
                    TotalEmails = m.Value.TotalEmails.Value,
                    FoldersUnderInbox = m.Value.FoldersUnderInbox,
                    LabelsOrFolders = m.Value.LabelsOrFolders.Count,
                    MultipleLabelsOrFolders = m.Value.MultipleLabelsOrFolders.Value

                }).ToList();

                // An empty list writes no main file, and its name is then left out of the returned
                // list.
                if (unitsToWrite.Count > 0)
                {
                    var MailReportFileName = System.IO.Path.Combine(outputFolder, ReportNames.MainReportFileName);
                    Logger.Debug($"Creating Mail Report. Path: {MailReportFileName} count: {unitsToWrite.Count}");
                    using (var reportWriter = new CsvWriter(new System.IO.StreamWriter(new System.IO.FileStream(MailReportFileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite), System.Text.Encoding.UTF8)))
                    {
                        // The registered class map sets the column layout used for each
                        // MailReportScanUnit row.
                        reportWriter.Configuration.RegisterClassMap<MailReportScanUnitCsvMapping>();
                        reportWriter.WriteRecords(unitsToWrite);
                    }
                    reports.Add(ReportNames.MainReportFileName);

                    Logger.Debug($"Finished Mail Report Creation.");
                }

                List<ScanError> scanErrros = new List<ScanError>();
                // Each user's error list is flattened into ScanError rows tagged with that user's
                // name, and users with a null or empty list add nothing. For example, two users
                // with 3 and 1 errors give 4 rows.
                results.UserEmails.Where(m => m.Value.Errors?.Count > 0).Select(ue => ue.Value.Errors.Select(e => new ScanError(ue.Value.User, e))).ToList().ForEach(scanErrros.AddRange);
                if (scanErrros.Count > 0)
                {
                    var errorReportFileName = System.IO.Path.Combine(outputFolder, ReportNames.MailScanError);
                    Logger.Debug($"Creating Mail Report. Path: {errorReportFileName} count: {unitsToWrite.Count}");
                    using (var reportWriter = new CsvHelper.CsvWriter(new System.IO.StreamWriter(new System.IO.FileStream(errorReportFileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite), System.Text.Encoding.UTF8)))
                    {
                        reportWriter.Configuration.RegisterClassMap<ScanErrorCsvMapping>();
                        reportWriter.WriteRecords(scanErrros);
                    }

                    reports.Add(ReportNames.MailScanError);

                    Logger.Debug($"Finished Scan Errors Report Creation.");
                }
                Logger.Debug($"Finished Mail Report Generation");
            }
            catch (Exception ex)
            {
                // Because the return comes after the catch, a failure while writing the error
                // report still leaves the main report name in the list.
                Logger.Error(ex, "Exception in mail csv report");
            }

            return reports;
        }
    }
}
