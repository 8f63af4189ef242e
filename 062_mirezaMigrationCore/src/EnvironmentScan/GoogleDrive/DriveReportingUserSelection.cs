/*
 * Lists user selection modes for drive reporting, each with a Description. The type is marked
 * Obsolete, so any use of it is flagged at build time.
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
