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
        OtherFolder,

        /// <summary>
        /// Set by the platform for configurations whose data lives in cloud storage or in the
        /// database; locally they work in the default (Program Data) folder.
        /// </summary>
        [Description("Cloud")]
        Cloud,

        [Description("Database")]
        Database,

        // Other names callers give the folders above.
        FileSystem = CommonApplicationData,
        Local = LocalApplicationData,
        Internal = OtherFolder
    }

}
