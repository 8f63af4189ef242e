/*
 * PST naming modes: a single label or folder, the original folder structure, or the PST's own
 * folder structure. Each of the two structure modes also has a variant that adds labels or
 * categories, and SingleLabel is 0, the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum PstArchiveNaming
    {
        [Description("Single Label/Folder")]
        SingleLabel,
        [Description("Original Folder Structure")]
        OriginalFolderStructure,
        [Description("Original Folder Structure and Label/Category")]
        OriginalLabelAndFolderStructure,
        [Description("PST Archive Folder Structure")]
        PstFolderStructure,
        [Description("PST Archive Folder Structure and Label/Category")]
        PstLabelAndFolderStructure
    }
}
