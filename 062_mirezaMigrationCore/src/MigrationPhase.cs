/*
 * Lists migration phases numbered 0 to 4 by position, each with display text in a Description
 * attribute; Test is the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum MigrationPhase
    {
        [Description("Test")] Test,

        [Description("Bulk")] Bulk,

        [Description("Delta")] Delta,

        [Description("Troubleshooting")] Troubleshooting,

        [Description("Configuration")] Configuration
    }
}
