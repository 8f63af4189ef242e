/*
 * Lists storage object kinds with explicit values 0 to 3 and display text; None is the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum StorageFileObjectType
    {
        [Description("None")] None = 0,
        [Description("Document")] Doc = 1,
        [Description("Folder")] Folder = 2,
        [Description("Shortcut")] Shortcut = 3
    }
}
