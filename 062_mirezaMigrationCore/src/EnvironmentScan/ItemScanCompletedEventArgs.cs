/*
 * Event data for a finished item scan: the item's Guid key and name.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan {
  public class ItemScanCompletedEventArgs : EventArgs {
    public Guid ItemKey {
      get;
      set;
    }
    public string Name {
      get;
      set;
    }
  }
}
