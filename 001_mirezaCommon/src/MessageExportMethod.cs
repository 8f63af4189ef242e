/*
 * Message export methods with display labels from their Description attributes.
 */
using System.ComponentModel;

namespace mireza.Common {
  public enum MessageExportMethod {
    [Description("Quick Messages")]
    QuickMessages,

    [Description("Filtered")]
    Filters
  }
}
