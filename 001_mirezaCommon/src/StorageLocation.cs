/*
 * Storage folder choices, with display labels from their Description attributes.
 */
using System.ComponentModel;

namespace mireza.Common {
  public enum StorageLocation {
    [Description("Application Data")]
    ApplicationData,

    [Description("Local Application Data")]
    LocalApplicationData,

    /// <summary>
    /// Named CommonApplicationData but shown to users as "Program Data".
    /// </summary>
    [Description("Program Data")]
    CommonApplicationData,

    [Description("Other Folder (Specify Below)")]
    OtherFolder
  }
}
