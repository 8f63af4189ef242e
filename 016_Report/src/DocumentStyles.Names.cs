/// <summary>
/// The rest of DocumentStyles (written for the build): the style names, fonts and measures that
/// ConfigureStyles sets. The built-in names are MigraDoc's own styles; the others are added there.
/// </summary>
internal sealed partial class DocumentStyles
{
    private const string BASE_STYLE = "Normal";
    private const string FIRST_HEADING_STYLE = "Heading1";
    private const string SECOND_HEADING_STYLE = "Heading2";
    private const string THIRD_HEADING_STYLE = "Heading3";
    private const string HEADER_STYLE = "Header";
    private const string FOOTER_STYLE = "Footer";
    private const string BOXED_STYLE = "TextBox";
    private const string INDEX_STYLE_1 = "TOC1";
    private const string INDEX_STYLE_2 = "TOC2";
    private const string INDEX_STYLE_3 = "TOC3";
    private const string BOLD_STYLE = "Bold";

    private const string DEFAULT_FONT_NAME = "Verdana";
    private const string LEGACY_FONT_NAME = "Arial";

    /// <summary>The right margin of an A4 page with MigraDoc's default margins (21 cm - 2 x 2.5 cm).</summary>
    private const string TAB_STOP_POSITION = "16cm";
    private const string BORDER_DISTANCE = "3pt";
}
