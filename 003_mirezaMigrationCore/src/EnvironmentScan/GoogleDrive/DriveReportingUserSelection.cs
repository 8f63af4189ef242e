/*
 * Chooses which users a Drive report covers; it is marked Obsolete, so every use raises a compiler
 * warning.
 */
using System;
using System.ComponentModel;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    [Obsolete]
    public enum DriveReportingUserSelection
    {
        [Description("Explicit List")]
        Explicit,
        [Description("Folder Editors")]
        Editors,
        [Description("Entire Domain")]
        Domain
    }
}
