/*
 * Lists three name resolution choices numbered 0 to 2 by position, each with display text;
 * DestinationSystem is the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum NotesNameResolution
    {
        [Description("Destination System")] DestinationSystem,
        [Description("Notes Internet Address")] InternetAddress,
        [Description("None")] None
    }
}
