/*
 * Builds MigraDoc documents for the migration report, either a full report over all users or a
 * report for one user. Both configure styles, add the cover section, and then add a section with
 * A4 page setup, headers and footers before handing the document to the writers that fill in the
 * content. The full report also appends statistics between the cover and that section. Because the
 * header and footer section comes after the cover, the cover carries none of those headers,
 * footers or page numbers.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Report;
using MigraDocCore.DocumentObjectModel;
using System;
using System.Collections.Generic;

internal sealed partial class ReportDocumentBuilder
{
    /// <summary>
    ///     the document must be in A4 Portrait
    /// </summary>
    public static Document BuildFullReport(Configuration configuration, string customerDomain,
        TotalStatistics totalStats, List<UserStatistics> userStats,
        Dictionary<string, List<ItemResultExport>> exportResultsPerUser,
        Dictionary<string, List<ItemResultImport>> importResultsPerUser, string startedByUser,
        string corporateLogoPath, string customerLogoPath)
    {
        var document = new Document();
        document.Info.Title = "Belvator™ Migration Environment Scan User Results";
        document.Info.Subject = "Belvator™ Migration Environment Scan User Results";
        document.Info.Author = "Belvator™ Migration Software";

        // Styles come first so the headings and added styles exist before any writer refers to
        // them.
        DocumentStyles.ConfigureStyles(document);
        Cover.DefineCover(configuration, document, customerDomain, null);
        StatisticsReportWriter.AppendStatisticsSection(configuration, document, userStats);

        AddHeaderFooterSection(configuration, document, customerDomain);
        PdfReportWriter.WriteMigrationReport(configuration, document, customerDomain, totalStats, startedByUser,
            corporateLogoPath, customerLogoPath, userStats);
        MemoryUtils.FlushMemory(true);
        PdfReportWriter.WriteUserStatisticsSection(configuration, document, customerDomain, userStats);
        MemoryUtils.FlushMemory(true);

        // User details go into the full report only when ProduceUserReports is off, so that the
        // full report carries them when no separate user reports are made.
        if (!configuration.ProduceUserReports)
        {
            PdfReportWriter.WriteUserDetails(configuration, document, customerDomain, userStats, exportResultsPerUser, importResultsPerUser);
        }

        return document;
    }

    /// <summary>
    ///     the document must be in A4 Portrait (sections here define this)
    /// </summary>
    public static Document BuildUserReport(Configuration configuration, string customerDomain,
        Dictionary<string, List<ItemResultExport>> exportResultsPerUser,
        Dictionary<string, List<ItemResultImport>> importResultsPerUser, UserStatistics userStat)
    {
        var document = new Document();
        document.Info.Title = "Belvator™ Migration Environment Scan User Results";
        document.Info.Subject = "Belvator™ Migration Environment Scan User Results";
        document.Info.Author = DEFAULT_CUSTOMER_REPORT_TITLE;

        DocumentStyles.ConfigureStyles(document);
        Cover.DefineCover(configuration, document, customerDomain, userStat.UserId);

        AddHeaderFooterSection(configuration, document, customerDomain);
        PdfReportWriter.WriteSingleUserDetail(configuration, document, exportResultsPerUser, importResultsPerUser, userStat);

        return document;
    }

    private static void AddHeaderFooterSection(Configuration configuration, Document document, string customerDomain)
    {
        var section = document.AddSection();
        section.PageSetup.PageFormat = PageFormat.A4;
        // The EvenPage will only be visible on custom print endpoints
        section.PageSetup.OddAndEvenPagesHeaderFooter = true;
        // Page numbers in this section count from 1 instead of continuing from the cover.
        section.PageSetup.StartingNumber = 1;

        HeaderFooter header = section.Headers.Primary;
        var title = DEFAULT_CUSTOMER_REPORT_TITLE;
        // A non-empty custom title replaces the default in both header lines.
        if (!string.IsNullOrEmpty(configuration.CustomReportTitle))
        {
            title = configuration.CustomReportTitle;
        }

        header.AddParagraph(string.Format(FORMAT_HEADER_FOOTER, title, customerDomain)).Format.Font.Color = Colors.Gray;
        // With odd and even headers enabled, the primary header serves odd pages only, so the same
        // text is also added to the even-page header.
        section.Headers.EvenPage.AddParagraph(string.Format(FORMAT_HEADER_FOOTER, title, customerDomain)).Format.Font.Color = Colors.Gray;

        // Footer
        var content = new Paragraph();
        content.Format.Font.Color = Colors.Gray;
        // The timestamp is taken once, when the section is built, and is formatted with the
        // current culture.
        content.AddText(string.Format(FORMAT_FOOTER, DateTime.Now.ToString(), VersionHelper.GetAppVersionString()));
        // The tab pushes the page number to the right-aligned tab stop that ConfigureStyles sets
        // on the footer style.
        content.AddTab();
        content.AddPageField();

        // Add paragraph with field-codes to footers.
        section.Footers.Primary.Add(content);
        // The even-page footer gets its own copy of the paragraph rather than the same object
        // already added to the primary footer.
        section.Footers.EvenPage.Add(content.Clone());
    }
}
