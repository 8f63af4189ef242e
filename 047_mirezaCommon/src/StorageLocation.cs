using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace mireza.Common
{
    /// <summary>
    /// The first three members map to special folders.
    /// </summary>
    public enum StorageLocation
    {
        [Description("Application Data")]
        ApplicationData,

        [Description("Local Application Data")]
        LocalApplicationData,

        [Description("Program Data")]
        CommonApplicationData,
        
        /// <summary>
        /// Only OtherFolder uses a user-specified path.
        /// </summary>
        [Description("Other Folder (Specify Below)")]
        OtherFolder
    }

}
