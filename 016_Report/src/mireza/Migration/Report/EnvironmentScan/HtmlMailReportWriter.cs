/*
 * Writes the HTML mail-scan report into the output directory. The report has a page header, a
 * summary that links to the available report files, an overview table of totals from the scan
 * results, and a per-user table. Every part is written in order to one StreamWriter, mostly
 * through the HtmlExtensions helpers. The per-user table is first built in a StringBuilder and
 * then written in a single call. Any exception is logged and swallowed, so the caller gets no
 * failure signal.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using NLog;

using mireza.Common;

using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;

using MigraDoc.Rendering;

namespace mireza.Migration.Report.EnvironmentScan
{
    public class HtmlMailReportWriter : IHtmlMailReportWriter
    {
        private readonly Logger _logger =
            LogManager.GetLogger("lorneLor.Net.Migration.Modules.Report.EnvironmentScan.HtmlMailReportWriter");

        public HtmlMailReportWriter()
        {
        }

        /// <summary>
        /// The output directory must already exist. The method reads scanResults.Email and
        /// scanResults.UserEmails directly. The reports list may be null or empty, in which case no
        /// list items are written.
        /// </summary>
        public void GenerateReport(Configuration configuration, string outputDirectory,
            MailScanResults scanResults, System.Collections.Generic.List<string> reports)
        {
            try
            {
                // The time is captured once, so the header shows a single generation timestamp.
                var now = DateTime.Now;
                _logger.Debug("Starting to create HTML Report");

                // Opening a StreamWriter on a path creates the file or overwrites an earlier
                // report with the same name.
                var htmlReportFile = Path.Combine(outputDirectory, RelativeFiles.HTML_REPORT_FILENAME);

                // The using block flushes and closes the file before the success message is
                // logged.
                using (var stream = new StreamWriter(htmlReportFile))
                {
                    HtmlExtensions.AddHtmlHeader(stream);
                    HtmlExtensions.AddFullReportHeader(stream, RelativeFiles.MAIL_REPORT_TITLE,
                        configuration.CustomImagePath,
                        configuration.ExportDomain, now.ToString("yyyy/M/d hh:mm"));

                    HtmlExtensions.OpenContentBlock(stream, "Summary - Reports Available", String.Empty);

                    stream.WriteLine("<p>");

                    stream.WriteLine("<div>" + VersionHelper.GetAppVersionString() + "</div>");
                    stream.WriteLine("<div>" + configuration.MigrationPlatform.GetDescription() + "</div>");
                    stream.WriteLine("Download All Reports <a href=\"AllReports.zip\">here</a>");
                    stream.WriteLine("<h5>List of individual Reports available:</h5>");

                    // Report names are sorted with the default string comparer before they are
                    // written. Each name is HTML-encoded for both the link target and the text, so
                    // "a&b.csv" is written as "a&amp;b.csv" in both places.
                    if (reports != null && reports.Any())
                    {
                        stream.WriteLine("<UL>");
                        reports.OrderBy(x => x).ToList().ForEach(x => stream.WriteLine($"<LI><a href='{WebUtility.HtmlEncode(x)}'>{WebUtility.HtmlEncode(x)}</a></LI>"));
                    }

                    stream.WriteLine("</UL></p>");

                    HtmlExtensions.OpenContentBlock(stream, "Overview", "Overview");

                    HtmlExtensions.OpenTable(stream);
                    // The date rows appear only when both the first and last email dates are
                    // known. A scan with only one of them shows neither row.
                    if (scanResults.Email.From.HasValue && scanResults.Email.To.HasValue)
                    {
                        HtmlExtensions.AddBasicOverviewRow(stream, "First Email Date", scanResults.Email.From.Value.ToString("yyyy/M/d hh:mm"));
                        HtmlExtensions.AddBasicOverviewRow(stream, "Last Email Date", scanResults.Email.To.Value.ToString("yyyy/M/d hh:mm"));
                    }
                    HtmlExtensions.AddBasicOverviewRow(stream, "Total Number of Emails", scanResults.Email.TotalEmails.ToString());

                    // For the Google Cloud Identity and Office 365 assessment platforms, the
                    // TotalFolders count is labelled as recipients. For any other platform it is
                    // labelled as crawled folders.
                    var foldersLabel = configuration.MigrationPlatform ==
                                       MigrationPlatformExport.AssessmentForGoogleCloudIdentity ||
                                       configuration.MigrationPlatform ==
                                       MigrationPlatformExport.AssessmentForOffice365
                        ? "Total Number of Recipients"
                        : "Total Number of Crawled Folders";

                    HtmlExtensions.AddBasicOverviewRow(stream, foldersLabel, scanResults.Email.TotalFolders.ToString());
                    // Sizes are turned into human-readable strings with two decimal places by the
                    // shared byte-size formatter.
                    HtmlExtensions.AddBasicOverviewRow(stream, "Total Size of Scanned Items",
                        StringUtil.StrFormatByteSizeCustom(scanResults.Email.TotalSizeBytes, 2));
                    HtmlExtensions.AddBasicOverviewRow(stream, "Total Number of Errors", scanResults.TotalErrors.ToString());
                    HtmlExtensions.CloseTable(stream);

                    HtmlExtensions.CloseContentBlock(stream);

                    // The per-user table sits inside divs with the no-display class and carries
                    // the tablesorter class. How it is shown or sorted depends on the page's
                    // styles and scripts.
                    var builder = new StringBuilder("<div id=\"slide6\" class=\"table-slide slide no-display\">");
                    builder.AppendLine();
                    builder.AppendLine("<div class=\"table-slide slide no-display\" id=\"Page1\">");
                    builder.AppendLine("<table class=\"tablesorter\">");
                    builder.AppendLine("<thead>");
                    builder.AppendLine("<th>User</th>");
                    builder.AppendLine("<th>Discoverd mailboxes</th>");
                    builder.AppendLine("<th>Archived items</th>");
                    builder.AppendLine("<th>Encrypted items</th>");
                    builder.AppendLine("<th>Oldest Item</th>");
                    builder.AppendLine("<th>Newest Item</th>");
                    builder.AppendLine("<th>Total Size</th>");
                    builder.AppendLine("<th>Average Size</th>");
                    builder.AppendLine("<th>Error Count</th>");
                    builder.AppendLine("</thead>");
                    builder.AppendLine("<tbody>");

                    // Each entry of UserEmails becomes one row, built from the entry's Value. Rows
                    // follow the collection's own enumeration order.
                    foreach (var userEmail in scanResults.UserEmails)
                    {
                        builder.AppendLine("<tr>");
                        // Only the user name is HTML-encoded, because the other cells are numbers,
                        // dates or formatted sizes.
                        builder.AppendLine("<td>" + WebUtility.HtmlEncode(userEmail.Value.User) + "</td>");
                        builder.AppendLine(string.Format("<td>{0}</td>", userEmail.Value.TotalEmails));
                        builder.AppendLine(string.Format("<td>{0}</td>", userEmail.Value.Archived.Value));
                        builder.AppendLine(string.Format("<td>{0}</td>", userEmail.Value.Encrypted.Value));
                        // A missing oldest or newest item date produces an empty cell rather than
                        // a placeholder.
                        builder.AppendLine("<td>" + (userEmail.Value.OldestItem?.ToString("yyyy/M/d hh:mm") ?? string.Empty) + "</td>");
                        builder.AppendLine("<td>" + (userEmail.Value.NewestItem?.ToString("yyyy/M/d hh:mm") ?? string.Empty) + "</td>");
                        builder.AppendLine("<td>" + StringUtil.StrFormatByteSizeCustom(userEmail.Value.TotalSize.Value, 2) +
                                           "</td>");
                        builder.AppendLine("<td>" + StringUtil.StrFormatByteSizeCustom(userEmail.Value.AverageSize, 2) + "</td>");
                        builder.AppendLine("</tr>");
                    }

                    builder.AppendLine("</tbody></table>");
                    builder.AppendLine("</div>");
                    builder.AppendLine("</div>");

                    // The builder's text is written with a trailing newline.
                    stream.WriteLine(builder);
                }

                _logger.Debug("HTML Report successfully created for Prescan.");
            }
            catch (Exception ex)
            {
                // If an error occurs after the file was opened, the file is left with whatever
                // content was written before the failure.
                _logger.Error(ex, "Unable to create HTML report");
            }
        }
    }
}
