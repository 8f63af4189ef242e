/*
 * Kinds of Google document; Text, the first member, is the zero default value.
 */
namespace mireza.Migration.Google
{
    public enum DocumentType
    {
        Text,
        Spreadsheet,
        Presentation,
        Drawing,
        Ocr,
        Other,
        Form
    }
}
