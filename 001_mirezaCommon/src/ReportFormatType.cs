/*
 * Report output formats with matching Description display labels.
 */
using System.ComponentModel;

namespace mireza.Common
{
  public enum ReportFormatType
  {
    [Description("Html")]
    Html,

    [Description("Pdf")]
    Pdf
  }
}
