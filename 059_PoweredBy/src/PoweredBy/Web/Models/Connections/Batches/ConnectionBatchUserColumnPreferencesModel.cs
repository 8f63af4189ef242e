/*
 * Holds which of the 16 Users-panel columns are shown, and converts that set to and from a
 * BitArray and an integer for saving. The 16 flags map to fixed bit positions: index 0 is the
 * archive path column and index 15 is the tasks column. The same order appears in
 * GetBitArrayFromProperties and in AssignPropertiesFromBitArray, so the two must change together.
 * If they fall out of step, a saved preference comes back on the wrong column.
 * GetIntegerValueOfBitArray packs the flags for storage. The int and BitArray constructors unpack
 * them.
 */
namespace PoweredBy.Web.Models.Connections.Batches
{
    using mireza.Common;
    using System.Collections;

    /// <summary>
    ///     Saved Column preferences for Users panel. Initial defaults are set here.
    /// </summary>
    public class ConnectionBatchUserColumnPreferencesModel
    {
        /// <summary>
        /// Writing new ConnectionBatchUserColumnPreferencesModel() calls this constructor, not the
        /// all-optional overload, because C# prefers a candidate that needs no default arguments.
        /// As a result, every flag starts false here.
        /// </summary>
        public ConnectionBatchUserColumnPreferencesModel()
        {
        }

        /// <summary>
        /// A caller must pass at least one argument to reach this overload. Any flag left out
        /// defaults to true, so new ConnectionBatchUserColumnPreferencesModel(showPasswordCol:
        /// false) shows every column except the password one.
        /// </summary>
        public ConnectionBatchUserColumnPreferencesModel(
            bool showArchivePathCol = true,
            bool showCalendarCol = true,
            bool showChannelsCol = true,
            bool showContactsCol = true,
            bool showFamilyNameCol = true,
            bool showDocPathCol = true,
            bool showDocPathDestCol = true,
            bool showDriveCol = true,
            bool showExportNameCol = true,
            bool showImportNameCol = true,
            bool showMailCol = true,
            bool showGivenNameCol = true,
            bool showNotesCol = true,
            bool showPasswordCol = true,
            bool showSitesCol = true,
            bool showTasksCol = true)
        {
            ShowArchivePathCol = showArchivePathCol;
            ShowCalendarCol = showCalendarCol;
            ShowChannelsCol = showChannelsCol;
            ShowContactsCol = showContactsCol;
            ShowFamilyNameCol = showFamilyNameCol;
            ShowDocPathCol = showDocPathCol;
            ShowDocPathDestCol = showDocPathDestCol;
            ShowDriveCol = showDriveCol;
            ShowExportNameCol = showExportNameCol;
            ShowImportNameCol = showImportNameCol;
            ShowMailCol = showMailCol;
            ShowGivenNameCol = showGivenNameCol;
            ShowNotesCol = showNotesCol;
            ShowPasswordCol = showPasswordCol;
            ShowSitesCol = showSitesCol;
            ShowTasksCol = showTasksCol;
        }

        /// <summary>
        ///     Will initialize default values for the columns with saved integer value.
        /// </summary>
        /// <param name="integerBitArrayRepresenation">The saved integer value.</param>
        public ConnectionBatchUserColumnPreferencesModel(int integerBitArrayRepresenation)
        {
            //  Turn the saved integer into a BitArray.
            BitArray ba = BitArrayHelper.IntToBitArray(integerBitArrayRepresenation);

            // BitArrayHelper sets the length of the BitArray. Any flag whose index falls past that
            // length keeps its default of false.
            AssignPropertiesFromBitArray(ba);
        }

        /// <summary>
        ///     Will initialize default values for the columns with saved binary value.
        /// </summary>
        /// <param name="bitArrayRepresentation">The saved binary value.</param>
        public ConnectionBatchUserColumnPreferencesModel(BitArray bitArrayRepresentation)
        {
            // The bits are read in the same order that GetBitArrayFromProperties writes them, so a
            // BitArray taken from one instance rebuilds the same flags.
            AssignPropertiesFromBitArray(bitArrayRepresentation);
        }

        /// <summary>
        /// This is bit index 0. Each following property takes the next index in declaration order,
        /// up to ShowTasksCol at index 15.
        /// </summary>
        public bool ShowArchivePathCol { get; set; }

        public bool ShowCalendarCol { get; set; }

        public bool ShowChannelsCol { get; set; }

        public bool ShowContactsCol { get; set; }

        public bool ShowFamilyNameCol { get; set; }

        public bool ShowDocPathCol { get; set; }

        public bool ShowDocPathDestCol { get; set; }

        public bool ShowDriveCol { get; set; }

        public bool ShowExportNameCol { get; set; }

        public bool ShowImportNameCol { get; set; }

        public bool ShowMailCol { get; set; }

        public bool ShowGivenNameCol { get; set; }

        public bool ShowNotesCol { get; set; }

        public bool ShowPasswordCol { get; set; }

        public bool ShowSitesCol { get; set; }

        public bool ShowTasksCol { get; set; }

        /// <summary>
        ///     Computed to be set as the BitArray value.
        /// </summary>
        public BitArray GetBitArrayFromProperties =>
            new BitArray(
                new[]
                {
                    ShowArchivePathCol,
                    ShowCalendarCol,
                    ShowChannelsCol,
                    ShowContactsCol,
                    ShowFamilyNameCol,
                    ShowDocPathCol,
                    ShowDocPathDestCol,
                    ShowDriveCol,
                    ShowExportNameCol,
                    ShowImportNameCol,
                    ShowMailCol,
                    ShowGivenNameCol,
                    ShowNotesCol,
                    ShowPasswordCol,
                    ShowSitesCol,
                    ShowTasksCol
                });

        /// <summary>
        ///     Our method for converting legacy "User" into a more understandable and correct value.
        ///     NOTE: this is the ordering for stuffing into the bitarray when saving.
        /// </summary>
        public int GetIntegerValueOfBitArray => BitArrayHelper.BitArrayToInt(GetBitArrayFromProperties);

        /// <summary>
        /// Copies bit i into the property for position i. For example, a three-bit array of true,
        /// false, true sets ShowArchivePathCol and ShowChannelsCol to true and ShowCalendarCol to
        /// false. It leaves the other thirteen properties untouched. An empty array changes
        /// nothing.
        /// </summary>
        private void AssignPropertiesFromBitArray(BitArray bitValues)
        {
            //  NOTE: this is the ordering from how we save into the bitarray.
            for (int i = 0; i < bitValues.Length; i++)
            {
                // Indexes above 15 match no case and are skipped, so extra bits in a longer array
                // have no effect.
                switch (i)
                {
                    case 0:
                        ShowArchivePathCol = bitValues[i];
                        break;
                    case 1:
                        ShowCalendarCol = bitValues[i];
                        break;
                    case 2:
                        ShowChannelsCol = bitValues[i];
                        break;
                    case 3:
                        ShowContactsCol = bitValues[i];
                        break;
                    case 4:
                        ShowFamilyNameCol = bitValues[i];
                        break;
                    case 5:
                        ShowDocPathCol = bitValues[i];
                        break;
                    case 6:
                        ShowDocPathDestCol = bitValues[i];
                        break;
                    case 7:
                        ShowDriveCol = bitValues[i];
                        break;
                    case 8:
                        ShowExportNameCol = bitValues[i];
                        break;
                    case 9:
                        ShowImportNameCol = bitValues[i];
                        break;
                    case 10:
                        ShowMailCol = bitValues[i];
                        break;
                    case 11:
                        ShowGivenNameCol = bitValues[i];
                        break;
                    case 12:
                        ShowNotesCol = bitValues[i];
                        break;
                    case 13:
                        ShowPasswordCol = bitValues[i];
                        break;
                    case 14:
                        ShowSitesCol = bitValues[i];
                        break;
                    // Index 15 is the last position written by GetBitArrayFromProperties. A new
                    // column needs case 16 here and a sixteenth-position entry appended at the end
                    // of that array.
                    case 15:
                        ShowTasksCol = bitValues[i];
                        break;
                }
            }
        }
    }
}
