/*
 * Two export methods, quick messages or filtered, with Description display labels.
 */
using System.ComponentModel;

namespace mireza.Common
{
    public enum MessageExportMethod
    {
        [Description("Quick Messages")]
        QuickMessages,
        [Description("Filtered")]
        Filters
    }
}
