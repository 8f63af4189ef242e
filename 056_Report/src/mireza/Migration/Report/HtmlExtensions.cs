/*
 * Static StreamWriter extension methods that write pieces of the HTML report pages: the document
 * opening and closing, title headers, section blocks, overview tables, statistics rows and
 * per-item result rows. A caller builds a page by calling them in order, with each opening helper
 * paired with its closing one, such as OpenContentBlock with CloseContentBlock and OpenTable with
 * CloseTable. Most helpers write their text arguments unchanged, so values from scan data must be
 * encoded by the caller. Only the domain, user names and user ids are encoded here. The logo is
 * embedded as a base64 data URI, so the page needs no separate image file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using mireza.Common;
using mireza.Migration.Core;
using System;
using mireza.Common.Extensions;
using mireza.Migration.Report;

namespace mireza.Migration.Report
{
  public static class HtmlExtensions
  {
    /// <summary>
    /// If an id, detail or reason contains either of these brackets, AddItemResultOverviewRow
    /// treats it before writing it out.
    /// </summary>
    private static readonly char[] testFor = new char[] { '<', '>' };

    public static void AddHtmlFooter(this StreamWriter sw)
    {
      sw.WriteLine("</div></body></html>");
    }

    public static void AddHtmlHeader(this StreamWriter sw)
    {
      sw.WriteLine("<html><head>");
    }

    /// <summary>
    /// The title defaults to the version name followed by "User Migration Report". A non-empty
    /// customReportTitle replaces the whole heading text and is written without encoding.
    /// </summary>
    public static void AddUserReportHeader(this StreamWriter sw, string customReportTitle, string customImagePath, string domain, string userName, string dateString)
    {
      var title = string.Format("<h1>{0} User Migration Report</h1>", VersionHelper.GetZenroVoVersionName());
      if (!string.IsNullOrEmpty(customReportTitle))
      {
        title = customReportTitle;
      }
      // The date string is parsed back from its folder-name form into a date and then converted
      // from UTC to local time for display.
      var mainHeader = string.Format
        ("<h1>{0}</h1>" + "<div>Domain: {1}</div>" + "<div>Version: {2}</div>" + "<div>Date: {3}</div>" + "<div>User: {4}</div>" + "</div>" + "</div>",
          title, WebUtility.HtmlEncode(domain), VersionHelper.GetAppVersionString(), DateTimeUtility.ParseUtcDateToLocal(DateTimeUtility.ConvertFolderStringToDate(dateString)), WebUtility.HtmlEncode(userName), GetCompanyImageHtml(customImagePath));


      sw.WriteLine(mainHeader);
    }

    /// <summary>
    /// Works like the user header but has no user line. It also writes the logo and, for
    /// failed-item runs, a retry notice after the heading block.
    /// </summary>
    public static void AddFullReportHeader(this StreamWriter sw, string customReportTitle, string customImagePath, string domain, string dateString, bool isFailedItemRun)
    {
      var title = string.Format
            ("<h1>{0} Migration Report</h1>", VersionHelper.GetZenroVoVersionName());
      if (!string.IsNullOrEmpty(customReportTitle))
      {
        title = customReportTitle;
      }

      var mainHeader = string.Format
        ("<h1>{0}</h1>" + "<div>Domain: {1}</div>" + "<div>Version: {2}</div>" + "<div>Date: {3}</div>" + "</div>" + "{4}" + "</div>" + "{5}",
          title, WebUtility.HtmlEncode(domain), VersionHelper.GetAppVersionString(), DateTimeUtility.ParseUtcDateToLocal(DateTimeUtility.ConvertFolderStringToDate(dateString)), GetCompanyImageHtml(customImagePath), isFailedItemRun ? "<div>This is a failed item retry</div>" : string.Empty);


      sw.WriteLine(mainHeader);
    }

    /// <summary>
    /// Starts from the built-in logo returned by ReportUtilities. When the custom path names an
    /// existing file, that file is read whole into memory and base64-encoded in its place.
    /// </summary>
    private static string GetCompanyImageHtml(string imagePath)
    {
      string base64Image = ReportUtilities.GetImageString();
      var companyLogo = string.Format(@"<img src=""data:image/png;base64,{0}"" alt=""logo"">", base64Image);
      // An empty or nonexistent custom path falls back to the built-in logo without any warning.
      if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
      {
        var imageType = "jpg";
        var ext = Path.GetExtension(imagePath);
        if (".PNG".Equals(ext, System.StringComparison.OrdinalIgnoreCase) ||
           ".JPG".Equals(ext, System.StringComparison.OrdinalIgnoreCase))
        {
          imageType = "png";
        }

        companyLogo = string.Format(@"<img src=""data:image/{0};base64,{1}"" alt=""logo"">"
            , imageType, Convert.ToBase64String(File.ReadAllBytes(imagePath)));
      }

      return companyLogo;
    }

    /// <summary>
    /// The section's name attribute takes anchorName, which is empty by default. The title is used
    /// both as the h2 text and as its data-menu-title. The three content divs are opened by
    /// OpenContent.
    /// </summary>
    public static void OpenContentBlock(this StreamWriter sw, string title, string anchorName = "")
    {
      sw.WriteLine("<!-- ======================= Section ======================= -->");
      sw.WriteLine("<section name=\"{1}\"><h2 data-menu-title=\"{0}\">{0}</h2>", title, anchorName);

      OpenContent(sw);
    }

    public static void OpenContent(this StreamWriter sw)
    {
      // These three nested wrapper divs are the ones CloseContentBlock closes.
      sw.WriteLine("<div class=\"el-ctn\"><div class=\"ml-scrollable ps ps--theme_default ps--active-y\"><div class=\"ml\">");
    }

    public static void CloseContentBlock(this StreamWriter sw)
    {
      sw.WriteLine("</div></div></div></div>");
    }

    /// <summary>
    /// Links are written only for ReportType.Full. Each target is a relative folder "&lt;userId
    /// with / replaced by -&gt;\&lt;dateString&gt;", so user id "dept/user1" links to "dept-user1\"
    /// followed by the date string. Null or empty ids are kept as they are.
    /// </summary>
    public static void AddTocPage(this StreamWriter sw, List<UserStatistics> userStatistics, string dateString, ReportType reportType)
    {
      sw.OpenContentBlock("Overview");
      sw.WriteLine("Click on a link below to jump directly to that section of this report.");
      sw.WriteLine("<ul>");
      sw.WriteLine("</ul>");
      sw.WriteLine("<ul>");
      sw.WriteLine("<li>User Migration Reports:");
      if (reportType == ReportType.Full)
      {
        foreach (var sUser in userStatistics.Select(p => p.UserId))
        {
          var folder = string.Format("{0}\\{1}", string.IsNullOrEmpty(sUser) ? sUser : sUser.Replace('/', '-'), dateString);
          sw.WriteLine(string.Format("<div><a href=\"{0}\">{1}</a></div>", WebUtility.HtmlEncode(folder), WebUtility.HtmlEncode(sUser)));
        }
      }
      sw.WriteLine("</li></ul>");
      sw.CloseContentBlock();
    }

    /// <summary>
    /// The text is written unencoded inside a div, so it may carry markup.
    /// </summary>
    public static void AddText(this StreamWriter sw, string text)
    {
      sw.WriteLine($"<div>{text}</div>");
    }

    /// <summary>
    /// The cell spans eight columns so that the title row covers wide tables.
    /// </summary>
    public static void AddBasicTitleRow(this StreamWriter sw, string text) {
      sw.WriteLine($"<tr><td colspan=\"8\" style=\" width: 100%; text-align: left; font-weight: bold; font-size: 18px; padding-bottom: 20px; padding-top:10px\">{text}</td></tr>");
    }

    public static void OpenTable(this StreamWriter sw)
    {
      sw.WriteLine("<table>");
    }

    public static void CloseTable(this StreamWriter sw)
    {
      sw.WriteLine("</table>");
    }

    /// <summary>
    /// The name and value are inserted unencoded, so callers pass values that are already formatted
    /// and safe as markup.
    /// </summary>
    public static void AddBasicOverviewRow(this StreamWriter sw, string name, string value)
    {
      var sb = string.Format(@"<tr><td class=""label"" nowrap=""""><strong>{0}</strong></td><td>{1}</td></tr>", name, value);
      sw.WriteLine(sb);
    }

    /// <summary>
    /// The tooltip string goes right after the name inside the strong tag, so "Total Errors" with
    /// "&amp;sup1;" renders with a superscript mark.
    /// </summary>
    public static void AddOverviewRowWithToolTip(this StreamWriter sw, string name, string value, string tooltip) {
      var sb = string.Format(@"<tr><td class=""label"" nowrap=""""><strong>{0}{1}</strong></td><td>{2}</td></tr>", name, tooltip, value);
      sw.WriteLine(sb);
    }

    /// <summary>
    /// The value cell gets a green background here, while AddStatisticRowFailure gives it a red one
    /// and a grey-bordered label.
    /// </summary>
    public static void AddStatisticRowSuccess(this StreamWriter sw, string name, string value)
    {
      var sb = string.Format(@"<tr><td class=""label"" nowrap="""">{0}</td><td style=""background-color:#53d3ad"">{1}</td></tr>", name, value);
      sw.WriteLine(sb);
    }

    public static void AddStatisticRowFailure(this StreamWriter sw, string name, string value)
    {
      var sb = string.Format(@"<tr><td class=""label"" nowrap="""" style=""border:1px solid grey;"">{0}</td><td style=""background-color:#fd9272"">{1}</td></tr>", name, value);
      sw.WriteLine(sb);
    }

    /// <summary>
    /// With addFixedStyle the table also gets the "fixed" class.
    /// </summary>
    public static void OpenPageWidthTable(this StreamWriter sw, bool addFixedStyle = false)
    {
      sw.WriteLine(addFixedStyle ? @"<table class=""pure-table pure-table-striped fixed"">" : @"<table class=""pure-table pure-table-striped"">");
    }

    public static void AddGeneralUserStatisticsHeaders(this StreamWriter sw)
    {
      sw.WriteLine("<tr><th></th><th style=\"border-bottom: 1px solid #D7E0DF!important;background-color:#969da5; color: white; padding:10px 20px;\">Status</th><th class=\"num-col1\">Items Exported</th><th class=\"num-col\">Items Imported</th><th class=\"num-col\">Export Failures</th><th class=\"num-col\">Import Failures</th></tr>");
    }

    /// <summary>
    /// Only UserId is encoded. Status and the four counts are written as they format.
    /// </summary>
    public static void AddGeneralUserStatisticsRow(this StreamWriter sw, UserStatistics stats)
    {
      var line = string.Format(@"<tr><td style=""padding-right:4px;font-weight: bold;"">{0}</td><td><center>{1}</center></td><td class=""num-col"">{2}</td><td class=""num-col"">{3}</td><td class=""num-col"">{4}</td>" +
        @"<td class=""num-col"">{5}</td></tr>", WebUtility.HtmlEncode(Convert.ToString(stats.UserId)), stats.Status, stats.TotalExportSuccess, stats.TotalImportSuccess, stats.TotalExportFailure, stats.TotalImportFailure);
      sw.WriteLine(line);
    }

    public static void AddItemResultHeaders(this StreamWriter sw)
    {
      sw.WriteLine("<tr><th style=\"border-bottom: 1px solid #d7dcdf!important; padding:2px 10px;\">Type</th><th style=\"border-bottom: 1px solid #d7dcdf!important; padding:2px 10px;\">Item Path</th><th style=\"border-bottom: 1px solid #d7dcdf!important; padding:2px 10px;\">Import path</th><th style=\"border-bottom: 1px solid #d7dcdf!important; padding:2px 10px;\">Reason</th><th style=\"border-bottom: 1px solid #d7dcdf!important; padding:2px 10px;\"> Result</th></tr>");
    }

    /// <summary>
    /// Id, Details and Reason must be non-null, because EndsWith and IndexOfAny are called on them.
    /// A trailing "+&lt;UserId&gt;" is cut off the id, so Id "msg42+user1" with UserId "user1"
    /// shows as "msg42". Values containing brackets are escaped (the id) or stripped of HTML
    /// (details and reason).
    /// </summary>
    public static void AddItemResultOverviewRow(this StreamWriter sw, ItemResult stats, bool success = false)
    {
      var cleanedId = stats.Id;
      if (cleanedId.EndsWith("+" + stats.UserId))
      {
        cleanedId = cleanedId.Substring(0, cleanedId.Length - ("+" + stats.UserId).Length);
      }

      var line = string.Format
      (@"<tr style=""font-size:85%""><td style=""border-bottom: 1px solid #e9ecf0; padding:2px 10px;"">{0}</td>" +
       @"<td style=""border-bottom: 1px solid #e9ecf0; padding:2px 10px;"">{1}</td>" +
       @"<td style=""border-bottom: 1px solid #e9ecf0; padding:2px 10px;"">{2}</td>" +
       @"<td style=""border-bottom: 1px solid #e9ecf0; padding:2px 10px;"">{3}</td>" +
       @"<td style=""border-bottom: 1px solid #e9ecf0; padding:2px 10px;"">{4}</td></tr>",
        stats.DetailedType, cleanedId.IndexOfAny(testFor) != -1 ? StringUtil.StringEncodeHTMLBrackets(cleanedId) : cleanedId,
        stats.Details.IndexOfAny(testFor) != -1 ? StringUtil.StripHtmlAgility(stats.Details, false) : stats.Details,
        stats.Reason.IndexOfAny(testFor) != -1 ? StringUtil.StripHtmlAgility(stats.Reason, false) : stats.Reason,
        success ? @"<span style=""display:inline-block;width:160px;text-align:center;background-color:#53d3ad;"">Success</span></td></tr>" :
        @"<span style=""display:inline-block;width:160px;text-align:center;background-color:#fd9272;"">Fail</span></td></tr>");
      // A single WriteLine puts the whole row on one line of the file.
      sw.WriteLine(line);
    }
  }
}
