/*
 * Appends a contents-style overview to the end of a MigraDoc PDF document: a page break, a bold
 * 14-point heading, then a fixed run of five entries and, optionally, three entries per user. Each
 * entry is a paragraph holding leading text, a page-number field that refers to a bookmark by
 * name, and trailing text. All texts, style names and bookmark names come from StringTable.cv. The
 * only inputs read are the configuration flag, the document's last section and the user statistics
 * list.
 */
using System.Collections.Generic;
using MigraDocCore.DocumentObjectModel;
using mireza.Migration.Core;

/// <summary>
/// Writes the overview section of the Pdf report
/// </summary>
internal sealed partial class StatisticsReportWriter
{
    #region [  Constructors  ]

    /// <summary>
    /// Holds no state; the work is done by the static method, so no instance is needed to call it.
    /// </summary>
    public StatisticsReportWriter()
    { }

    #endregion

    #region [  Common Operatins  ]

    /// <summary>
    /// Expects p_doc to already contain a section, because everything is appended to LastSection
    /// rather than to a new section.
    /// </summary>
    public static void AppendStatisticsSection(Configuration p_cfg, Document p_doc, List<UserStatistics> p_lstStats)
    {
        Section sec = p_doc.LastSection;
        // Starts the overview on a fresh page, after whatever the last section already holds.
        sec.AddPageBreak();

        Paragraph paraHeading = sec.AddParagraph(StringTable.cv(-1000309764));
        paraHeading.Format.Font.Size = 14;
        paraHeading.Format.Font.Bold = true;
        paraHeading.Format.SpaceAfter = 24;

        Paragraph paraTOCEntry_I = sec.AddParagraph();
        paraTOCEntry_I.Style = StringTable.cv(-1000326469);
        paraTOCEntry_I.AddText(StringTable.cv(-1000326554));
        paraTOCEntry_I.AddPageRefField(StringTable.cv(-1000327053));
        paraTOCEntry_I.AddText(StringTable.cv(-1000326655));

        Paragraph paraTOCEntry_II = sec.AddParagraph();
        paraTOCEntry_II.Style = StringTable.cv(-1000326587);
        paraTOCEntry_II.AddText(StringTable.cv(-1000326646));
        paraTOCEntry_II.AddPageRefField(StringTable.cv(-1000327166));
        paraTOCEntry_II.AddText(StringTable.cv(-1000326655));

        Paragraph paraTOCEntry_III = sec.AddParagraph();
        paraTOCEntry_III.Style = StringTable.cv(-1000326587);
        paraTOCEntry_III.AddText(StringTable.cv(-1000326624));
        paraTOCEntry_III.AddPageRefField(StringTable.cv(-1000326956));
        paraTOCEntry_III.AddText(StringTable.cv(-1000326655));

        Paragraph paraTOCEntry_IV = sec.AddParagraph();
        paraTOCEntry_IV.Style = StringTable.cv(-1000326469);
        paraTOCEntry_IV.AddText(StringTable.cv(-1000326605));
        paraTOCEntry_IV.AddPageRefField(StringTable.cv(-1000325494));
        paraTOCEntry_IV.AddText(StringTable.cv(-1000326655));

        Paragraph paraTOCEntry_V = sec.AddParagraph();
        paraTOCEntry_V.Style = StringTable.cv(-1000326587);
        paraTOCEntry_V.AddText(StringTable.cv(-1000327736));
        paraTOCEntry_V.AddPageRefField(StringTable.cv(-1000325558));
        paraTOCEntry_V.AddText(StringTable.cv(-1000326655));

        // Per-user entries are added only when ProduceUserReports is false. An empty list adds
        // nothing after entry V.
        if (p_cfg.ProduceUserReports == false)
        {
            foreach (UserStatistics userStat in p_lstStats)
            {
                Paragraph paraTOCEntry_User = sec.AddParagraph();
                paraTOCEntry_User.Style = StringTable.cv(-1000326587);
                paraTOCEntry_User.AddText(string.Format(StringTable.cv(-1000327704), userStat.UserId));
                // The user's UserId is formatted into the bookmark name, so users with ids 7 and 9
                // get names that differ only in that id.
                paraTOCEntry_User.AddPageRefField(string.Format(StringTable.cv(-1000326835), userStat.UserId));
                paraTOCEntry_User.AddText(StringTable.cv(-1000326655));

                // The two sub-entries per user use a third style, unlike the user entry above
                // them.
                Paragraph paraTOCEntry_UProp = sec.AddParagraph();
                paraTOCEntry_UProp.Style = StringTable.cv(-1000326576);
                paraTOCEntry_UProp.AddText(StringTable.cv(-1000327807));
                paraTOCEntry_UProp.AddPageRefField(string.Format(StringTable.cv(-1000326888), userStat.UserId));
                paraTOCEntry_UProp.AddText(StringTable.cv(-1000326655));

                Paragraph paraTOCEntry_UI = sec.AddParagraph();
                paraTOCEntry_UI.Style = StringTable.cv(-1000326576);
                paraTOCEntry_UI.AddText(StringTable.cv(-1000327779));
                paraTOCEntry_UI.AddPageRefField(string.Format(StringTable.cv(-1000326858), userStat.UserId));
                paraTOCEntry_UI.AddText(StringTable.cv(-1000326655));
            }
        }
    }
    #endregion
}
