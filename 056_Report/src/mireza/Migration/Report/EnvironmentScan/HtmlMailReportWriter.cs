/*
 * Writes an HTML summary of a mail environment scan to "environment scan.html" in the configured
 * output folder. GenerateReport streams the page header, an overview block with version, platform
 * and links to per-user reports, and then a two-column table of mailbox totals. After that it
 * builds the user statistics table in a StringBuilder, with AppendUserReport adding the rows, and
 * writes that table in one piece. The options' ShowAdditionalInformation flag picks a 13-column or
 * a 10-column layout, and the header code and the row code must follow the same choice. Any
 * exception is logged and swallowed, so a failure can leave a partly written file without the
 * caller knowing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Report.EnvironmentScan; 
using mireza.Migration.Report;
using NLog;
using Path = System.IO.Path;

namespace mireza.Migration.Report.EnvironmentScan
{
  /// <summary>
  /// Stateless apart from the logger and the footnote mark, so one instance can write any number of
  /// reports in turn.
  /// </summary>
  public class HtmlMailReportWriter : IHtmlMailReportWriter
  {
    /// <summary>
    /// Writes to the logger named "Instrumentation". The start and end of each report are logged at
    /// Debug level and failures at Error level.
    /// </summary>
    readonly NLog.Logger _logger = LogManager.GetLogger("Instrumentation");
    /// <summary>
    /// HTML entity for a superscript one. It is appended to error labels and counts, but only when
    /// errors exist.
    /// </summary>
    private string _footnoteIcon = "&sup1;";

    public HtmlMailReportWriter()
    {
    }

    /// <summary>
    /// The configuration supplies the title, logo path, domain, platform and migration type. The
    /// options supply the output folder and the layout flag. The reports list holds link targets,
    /// and when it is null or empty the link list is skipped.
    /// </summary>
    public void GenerateReport(Configuration configuration, BaseScanEnvironmentOptions options, MailScanResults scanResults, List<string> reports)
    {
      try
      {
        // The local time is captured once and passed through FormatAsFolderString. The header
        // helper turns that string back into a date for display.
        var generationDateTime = DateTime.Now;
        _logger.Debug("Writing HTML report");
        // The file name is fixed, so each run overwrites any earlier report in the same folder.
        var outputFileName = Path.Combine(options.OutputFolderPath, "environment scan.html");

        // For a failed-items-only run the header gets an extra line saying this is a retry.
        var generateFailedItemReport = configuration.MigrationType == MigrationType.RunFailedItemsOnly;


        // Disposing the writer flushes and closes the file even when a later step throws. The
        // catch below then only logs the error.
        using (var sw = new StreamWriter(outputFileName))
        {
          sw.AddHtmlHeader();

          sw.AddFullReportHeader("Scan Report", configuration.CustomImagePath, configuration.ExportDomain, generationDateTime.FormatAsFolderString(), generateFailedItemReport);

          sw.OpenContentBlock("Overview");

          sw.WriteLine("<ul>");
          sw.WriteLine("<li>MailScan Version: " + VersionHelper.GetAppVersionString() + "</li>");
          sw.WriteLine("<li>Migration Platform: " + configuration.MigrationPlatform.GetDescription() + "</li>");
          sw.WriteLine("</ul>");

          sw.WriteLine("Click on a link below to jump directly to that section of this report.");

          // Links are sorted with the default string comparer. Each link uses the encoded path
          // both as its target and as its visible text.
          if (reports != null && reports.Count > 0)
          {
            sw.WriteLine("<li>User Migration Reports:");
            reports.OrderBy(str => str).ToList().ForEach(s => sw.WriteLine($"<div><a href=\"{Encode(s)}\">{Encode(s)}</a></div>"));
          }

          sw.CloseContentBlock();

          sw.OpenContentBlock("Migration Overview", "Migration Overview");

          sw.OpenTable();

          // Both date rows are written only when both bounds are known. If either one is missing,
          // both rows are left out.
          if (scanResults.Email.From != null && scanResults.Email.To != null)
          {
            sw.AddBasicOverviewRow("Oldest Email Message", scanResults.Email.From.Value.ToString("yyyy-MM-dd"));
            sw.AddBasicOverviewRow("Newest Email Message", scanResults.Email.To.Value.ToString("yyyy-MM-dd"));
          }

          sw.AddBasicOverviewRow("Total Email Message Count", scanResults.Email.TotalEmails.ToString());
          // Only the row label changes for the Google platform, where folders are counted as
          // labels. The value still comes from TotalFolders.
          var totalFolderLabel = configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration ? "Total Email Label Count" : "Total Email Folder Count";
          sw.AddBasicOverviewRow(totalFolderLabel, scanResults.Email.TotalFolders.ToString());
        
          sw.AddBasicOverviewRow("Total Email Size", StringUtil.StrFormatByteSizeCustom(scanResults.Email.TotalSizeBytes));


          // With errors, the label carries the footnote mark, for example "Total Errors&sup1;",
          // and the count cell stays plain. Without errors, a plain row shows 0.
          if (scanResults.TotalErrors > 0)
          {
            sw.AddOverviewRowWithToolTip("Total Errors", scanResults.TotalErrors.ToString(), _footnoteIcon);
          }
          else
            sw.AddBasicOverviewRow("Total Errors", scanResults.TotalErrors.ToString());
        
          sw.CloseTable();

          sw.CloseContentBlock();

          //Create report section
          var sbUserReports = new StringBuilder();
          // The blank line and the HTML comment mark where the user section begins in the page
          // source.
          sbUserReports.AppendWindowsEndOfLine(" ");
          sbUserReports.AppendWindowsEndOfLine("<!-- ======================= User Report Section ======================= -->");
          // The title row spans two columns whichever layout is chosen below.
          sbUserReports.AppendWindowsEndOfLine("<table style='border-collapse: collapse; border: 1px solid #ddd; width: 100%;'>");
          sbUserReports.AppendWindowsEndOfLine("<thead>");
          sbUserReports.AppendWindowsEndOfLine("<tr>");
          sbUserReports.AppendWindowsEndOfLine("<th colspan='2'><span style=\"color:#FFFFFF;font-family:Verdana;font-weight:bold\">User Statistics</span></th>");
          sbUserReports.AppendWindowsEndOfLine("</tr>");
          //Build the header row
          sbUserReports.AppendWindowsEndOfLine("<tr>");

          // Both branches write the same first nine headers. The extended layout adds Total
          // Attachment Size, Mailbox Type and Has Archive Mailbox before Scan Status, giving 13
          // columns against 10. AppendUserReport must write its cells in this same order for each
          // layout.
          if (options.ShowAdditionalInformation)
          {
            sbUserReports.AppendWindowsEndOfLine("<th><b>User</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Total Message Count</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Archived Message Count</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Encrypted Message Count</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Error Count</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Oldest Item</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Newest Item</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Total Size</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Average Size Of Messages</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Total Attachment Size</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Mailbox Type</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Has Archive Mailbox</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Scan Status</b></th>");
            sbUserReports.AppendWindowsEndOfLine("</tr></thead>");
            AppendUserReport(scanResults, options, sbUserReports);
          }
          else
          {
            sbUserReports.AppendWindowsEndOfLine("<th><b>User</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Total Message Count</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Archived Message Count</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Encrypted Message Count</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Error Count</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Oldest Item</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Newest Item</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Total Size</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Average Size Of Messages</b></th>");
            sbUserReports.AppendWindowsEndOfLine("<th><b>Scan Status</b></th>");
            sbUserReports.AppendWindowsEndOfLine("</tr></thead>");
            AppendUserReport(scanResults, options, sbUserReports);
          }

          sbUserReports.AppendWindowsEndOfLine("</tbody></table>");
          sbUserReports.AppendWindowsEndOfLine("</div>");
          sbUserReports.AppendWindowsEndOfLine("</div>");
          sbUserReports.AppendWindowsEndOfLine("</div>");
          // The finished StringBuilder goes to WriteLine(object), which writes its ToString text.
          // The whole user section therefore lands in the file only after every row has been
          // built.
          sw.WriteLine(sbUserReports);
        }

        _logger.Debug("Completed Writing HTML report");
      }
      catch (Exception e)
      {
        // The error is logged and not rethrown, so GenerateReport returns normally even when the
        // report was not written.
        _logger.Error(e, "Error while generating User Migration summary report");
      }
    }

    /// <summary>
    /// Adds one row for each entry of scanResults.UserEmails, in the dictionary's enumeration
    /// order. It then adds summary rows for scan items whose export type is not "Mail".
    /// </summary>
    private void AppendUserReport(MailScanResults scanResults, BaseScanEnvironmentOptions options, StringBuilder sbUserReports)
    {
      // The items are split by an exact, case-sensitive match of ExportType against "Mail". Every
      // other export type, null included, goes into foldersToScan.
      var itemsToScan = options.ItemsToScan.Where((ItemToScan p) => (p.ExportType == "Mail")).ToList();
      var foldersToScan = options.ItemsToScan.Where((ItemToScan p) => p.ExportType != "Mail").ToList();

      if (options.ShowAdditionalInformation)
        foreach (var kvp in scanResults.UserEmails)
        {
          // A null Errors collection counts as zero errors.
          var errorCount = kvp.Value.Errors == null ? 0 : kvp.Value.Errors.Count;
          sbUserReports.AppendWindowsEndOfLine("<tr>");
          // The user name is HTML-encoded, while the numeric counts are formatted directly.
          sbUserReports.AppendWindowsEndOfLine("<td align='center'>" + Encode(kvp.Value.User) + "</td>");
          sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{0}</td>", kvp.Value.TotalEmails));
          sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{0}</td>", kvp.Value.Archived));
          sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{0}</td>", kvp.Value.Encrypted));

          if (errorCount > 0)
          {
            // The count comes first and the footnote mark after it. For 3 errors the cell reads "3
            // &sup1;".
            sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{1} {0}</td>", _footnoteIcon, errorCount));
          }
          else
            sbUserReports.AppendWindowsEndOfLine("<td>0</td>");

          // A missing date gives an empty cell rather than dropping the cell, which keeps the
          // columns aligned.
          sbUserReports.AppendWindowsEndOfLine("<td>" + (kvp.Value.OldestItem?.ToString("yyyy-MM-dd") ?? string.Empty) + "</td>");
          sbUserReports.AppendWindowsEndOfLine("<td>" + (kvp.Value.NewestItem?.ToString("yyyy-MM-dd") ?? string.Empty) + "</td>");
          sbUserReports.AppendWindowsEndOfLine("<td>" + StringUtil.StrFormatByteSizeCustom(kvp.Value.TotalSize) + "</td>");
          sbUserReports.AppendWindowsEndOfLine("<td>" + StringUtil.StrFormatByteSizeCustom(kvp.Value.AverageSize) + "</td>");
          sbUserReports.AppendWindowsEndOfLine("<td>" + StringUtil.StrFormatByteSizeCustom(kvp.Value.TotalAttachmentSize) + "</td>");
          sbUserReports.AppendWindowsEndOfLine("<td>" + Encode(kvp.Value.MailboxType) + "</td>");
          // The boolean is formatted by string.Format, so the cell shows "True" or "False".
          sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{0}</td>", kvp.Value.HasArchiveMailbox));
          sbUserReports.AppendWindowsEndOfLine("<td>" + Encode(kvp.Value.ScanStatus) + "</td>");
          sbUserReports.AppendWindowsEndOfLine("</tr>");
        }
      else
        foreach (var kvp in scanResults.UserEmails)
      {
        var errorCount = kvp.Value.Errors == null ? 0 : kvp.Value.Errors.Count;
        sbUserReports.AppendWindowsEndOfLine("<tr>");
        sbUserReports.AppendWindowsEndOfLine("<td align='center'>" + Encode(kvp.Value.User) + "</td>");
        sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{0}</td>", kvp.Value.TotalEmails));
        sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{0}</td>", kvp.Value.Archived));
        sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{0}</td>", kvp.Value.Encrypted));

        if (errorCount > 0)
        {
          sbUserReports.AppendWindowsEndOfLine(string.Format("<td>{1} {0}</td>", _footnoteIcon, errorCount));
        }
        else
          sbUserReports.AppendWindowsEndOfLine("<td>0</td>");

        sbUserReports.AppendWindowsEndOfLine("<td>" + (kvp.Value.OldestItem?.ToString("yyyy-MM-dd") ?? string.Empty) + "</td>");
        sbUserReports.AppendWindowsEndOfLine("<td>" + (kvp.Value.NewestItem?.ToString("yyyy-MM-dd") ?? string.Empty) + "</td>");
        sbUserReports.AppendWindowsEndOfLine("<td>" + StringUtil.StrFormatByteSizeCustom(kvp.Value.TotalSize) + "</td>");
        sbUserReports.AppendWindowsEndOfLine("<td>" + StringUtil.StrFormatByteSizeCustom(kvp.Value.AverageSize) + "</td>");
        sbUserReports.AppendWindowsEndOfLine("<td>" + Encode(kvp.Value.ScanStatus) + "</td>");
        sbUserReports.AppendWindowsEndOfLine("</tr>");
      }

      //Add Failed Emails
      if (itemsToScan.Count() == 0 && foldersToScan.Count() > 0)
      {
        // Both branches write the same rows, so they appear whenever there is at least one
        // non-Mail item, whatever the Mail count. With two such items the title reads "(2 users
        // failed)" and is followed by their two names joined with " | ".
        sbUserReports.AppendWindowsEndOfLine("<tr>");
        sbUserReports.AppendWindowsEndOfLine(string.Format("<td colspan='2' align='center'>Selected items to export  - ({0} users failed)</td>", foldersToScan.Count()));
        sbUserReports.AppendWindowsEndOfLine("</tr>");
        sbUserReports.AppendWindowsEndOfLine("<tr>");
        // The label cell is followed by the encoded import user names of the non-Mail items.
        sbUserReports.AppendWindowsEndOfLine("<td class='label' nowrap>Migrated Users List:</td><td>" + ProcessedUser(foldersToScan, " | ") + "</td>");
        sbUserReports.AppendWindowsEndOfLine("</tr>");
      }
      else if (itemsToScan.Count() > 0 && foldersToScan.Count() > 0)
      {
        sbUserReports.AppendWindowsEndOfLine("<tr>");
        sbUserReports.AppendWindowsEndOfLine(string.Format("<td colspan='2' align='center'>Selected items to export - ({0} users failed)</td>", foldersToScan.Count()));
        sbUserReports.AppendWindowsEndOfLine("</tr>");
        sbUserReports.AppendWindowsEndOfLine("<tr>");
        sbUserReports.AppendWindowsEndOfLine("<td class='label' nowrap>Migrated Users List:</td><td>" + ProcessedUser(foldersToScan, " | ") + "</td>");
        sbUserReports.AppendWindowsEndOfLine("</tr>");
      }
    }

    /// <summary>
    /// Joins the encoded ImportUserName of each item with the separator. An empty sequence gives an
    /// empty string.
    /// </summary>
    private string ProcessedUser(IEnumerable<ItemToScan> SelectedUsers, string separator)
    {
      return String.Join(separator, SelectedUsers.Select(x => Encode(x.ImportUserName)));
    }

    /// <summary>
    /// Convert.ToString turns null into an empty string, and HtmlEncode then escapes characters
    /// such as &lt;, &gt;, &amp; and quotes before the value enters the markup.
    /// </summary>
    private static string Encode(object value)
    {
      return WebUtility.HtmlEncode(Convert.ToString(value));
    }
  }
}
