/*
 * Lists five naming choices numbered 0 to 4 by position, each with display text. One uses a single
 * label, two use the original folder structure and two use the PST folder structure, each pair
 * with and without a label or category. SingleLabel is the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum PstArchiveNaming
    {
        [Description("Single Label/Folder")] SingleLabel,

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
