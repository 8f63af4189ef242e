/*
 * Extends the base scan unit for a Google Drive item with an external-ownership flag, one int
 * property per role from commenters to organizers, parent ids and a shared-drive flag. ParentIds
 * stays null after either constructor until assigned.
 */
using mireza.Migration.Core.EnvironmentScan.Validation;
using NLog;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan {
  public class GoogleDriveEnvironmentScanUnit : BaseEnvironmentScanUnit {
    public bool OwnedExternally {
      get;
      set;
    }
    public int Commenters {
      get;
      set;
    }
    public int Owners {
      get;
      set;
    }

    public int Writers {
      get;
      set;
    }

    public int Readers {
      get;
      set;
    }
    
    public int Organizers {
      get;
      set;
    }
    public List<string> ParentIds { get; set; }
    public bool IsSharedDrive { get; set; }

    public GoogleDriveEnvironmentScanUnit() {
    }


    public GoogleDriveEnvironmentScanUnit(ScanItemValidationResult validationResult)
      : base(validationResult) {
    }

  }
}
