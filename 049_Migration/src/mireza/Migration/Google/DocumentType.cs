/*
 * Enumerates kinds of Google document, from text and spreadsheets to forms.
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
