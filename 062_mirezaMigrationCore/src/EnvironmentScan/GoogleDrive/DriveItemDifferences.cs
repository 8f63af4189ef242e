/*
 * Holds two string-to-string maps of missing and extra differences for one user id; both stay null
 * until assigned.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive {
  public class DriveItemDifferences {
    public string UserId {
      get;
      set;
    }
    public Dictionary<string, string> MissingDifferences {
      get;
      set;
    }
    public Dictionary<string, string> ExtraDifferences {
      get;
      set;
    }

  }
}
