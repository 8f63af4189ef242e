/*
 * Sets fonts, spacing, page breaks and tab stops on the built-in styles of a MigraDoc document,
 * and adds derived styles for boxed text, three indented entry levels and bold text. Every added
 * style is based on the base style, so it takes on the font chosen at the top unless it overrides
 * it. The call belongs before any content that uses these styles is written.
 */
using MigraDocCore.DocumentObjectModel;
using System;

internal sealed partial class DocumentStyles
{
    public static void ConfigureStyles(Document document)
    {
        Style style = document.Styles[BASE_STYLE];
        // An OS major version below 6 gets the legacy font at 9 pt; any later version gets the
        // default font at 10 pt.
        if (Environment.OSVersion.Version.Major < 6)
        {
            style.Font.Name = LEGACY_FONT_NAME;
            style.Font.Size = 9;
        }
        else
        {
            style.Font.Name = DEFAULT_FONT_NAME;
            style.Font.Size = 10;
        }

        style = document.Styles[FIRST_HEADING_STYLE];
        style.Font.Name = LEGACY_FONT_NAME;
        style.Font.Size = 14;
        style.Font.Bold = true;
        style.Font.Color = Colors.RoyalBlue;
        // Each first-level heading starts on a new page, while second-level headings below are
        // explicitly kept from doing so.
        style.ParagraphFormat.PageBreakBefore = true;
        style.ParagraphFormat.SpaceAfter = 6;

        style = document.Styles[SECOND_HEADING_STYLE];
        style.Font.Size = 12;
        style.Font.Bold = true;
        style.ParagraphFormat.PageBreakBefore = false;
        style.ParagraphFormat.SpaceBefore = 8;
        style.ParagraphFormat.SpaceAfter = 6;

        style = document.Styles[THIRD_HEADING_STYLE];
        style.Font.Size = 10;
        style.Font.Bold = true;
        style.Font.Italic = true;
        style.ParagraphFormat.SpaceBefore = 8;
        style.ParagraphFormat.SpaceAfter = 3;

        style = document.Styles[HEADER_STYLE];
        // The right-aligned tab stop lets header and footer text push a trailing part, such as a
        // page number, to that position.
        style.ParagraphFormat.AddTabStop(TAB_STOP_POSITION, TabAlignment.Right);

        style = document.Styles[FOOTER_STYLE];
        style.ParagraphFormat.AddTabStop(TAB_STOP_POSITION, TabAlignment.Right);

        style = document.Styles.AddStyle(BOXED_STYLE, BASE_STYLE);
        style.ParagraphFormat.Alignment = ParagraphAlignment.Justify;
        style.ParagraphFormat.Borders.Width = 2.5;
        style.ParagraphFormat.Borders.Distance = BORDER_DISTANCE;
        style.ParagraphFormat.Shading.Color = Colors.SkyBlue;

        // The three entry levels differ only in left indent (0, 1 and 2 cm), and each has a dotted
        // leader running to a right-aligned tab stop.
        style = document.Styles.AddStyle(INDEX_STYLE_1, BASE_STYLE);
        style.ParagraphFormat.AddTabStop(TAB_STOP_POSITION, TabAlignment.Right, TabLeader.Dots);
        style.ParagraphFormat.Font.Color = Colors.RoyalBlue;

        style = document.Styles.AddStyle(INDEX_STYLE_2, BASE_STYLE);
        style.ParagraphFormat.LeftIndent = Unit.FromCentimeter(1);
        style.ParagraphFormat.AddTabStop(TAB_STOP_POSITION, TabAlignment.Right, TabLeader.Dots);
        style.ParagraphFormat.Font.Color = Colors.RoyalBlue;

        style = document.Styles.AddStyle(INDEX_STYLE_3, BASE_STYLE);
        style.ParagraphFormat.LeftIndent = Unit.FromCentimeter(2);
        style.ParagraphFormat.AddTabStop(TAB_STOP_POSITION, TabAlignment.Right, TabLeader.Dots);
        style.ParagraphFormat.Font.Color = Colors.RoyalBlue;

        style = document.Styles.AddStyle(BOLD_STYLE, BASE_STYLE);
        style.ParagraphFormat.Font.Bold = true;
    }
}
