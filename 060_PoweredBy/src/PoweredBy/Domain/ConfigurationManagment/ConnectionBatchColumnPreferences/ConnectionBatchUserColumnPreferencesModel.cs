/*
 * Holds seventeen show/hide flags for batch columns and converts them to and from a BitArray and
 * an integer, so a whole set can be stored as one number. Each flag has a fixed bit index, from 0
 * for archive path up to 16 for links parser. GetBitArrayFromProperties and the switch in
 * SetPropertiesFromBitArray both follow that order, and BitArrayHelper handles the integer form in
 * both directions. Changing one order without the other makes saved values decode into the wrong
 * columns.
 */
using mireza.Common;
using System.Collections;

namespace PoweredBy.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences
{
	public class ConnectionBatchUserColumnPreferencesModel
	{

		private bool _showArchivePathCol;
		private bool _showCalendarCol;
		private bool _showChannelsCol;
		private bool _showContactsCol;
		private bool _showFamilyNameCol;
		private bool _showDocPathCol;
		private bool _showDocPathDestCol;
		private bool _showDriveCol;
		private bool _showExportNameCol;
		private bool _showImportNameCol;
		private bool _showMailCol;
		private bool _showGivenNameCol;
		private bool _showNotesCol;
		private bool _showPasswordCol;
		private bool _showSitesCol;
		private bool _showTasksCol;
		private bool _showLinksParserCol;
		/// <summary>
		/// Leaves every flag false, since the fields keep their default values; a call with no
		/// arguments picks this constructor, not the one whose parameters all default to true.
		/// </summary>
		public ConnectionBatchUserColumnPreferencesModel() { }

		/// <summary>
		/// Every parameter defaults to true, so callers name only the columns to hide; for example,
		/// showPasswordCol: false shows every column except password.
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
			bool showTasksCol = true,
			bool showLinksParserCol = true
		)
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
			ShowLinksParserCol = showLinksParserCol;
		}

		/// <summary>
		/// Expands the stored integer into bits with BitArrayHelper, then reads them by index in
		/// the same way as the BitArray constructor.
		/// </summary>
		public ConnectionBatchUserColumnPreferencesModel(int integerBitArrayRepresenation)
		{
			var bitArray = BitArrayHelper.IntToBitArray(integerBitArrayRepresenation);

			SetPropertiesFromBitArray(bitArray);
		}

		public ConnectionBatchUserColumnPreferencesModel(BitArray bitArrayRepresentation)
		{
			SetPropertiesFromBitArray(bitArrayRepresentation);
		}

		public bool ShowArchivePathCol { get => _showArchivePathCol; set => _showArchivePathCol = value; }
		public bool ShowCalendarCol { get => _showCalendarCol; set => _showCalendarCol = value; }
		public bool ShowChannelsCol { get => _showChannelsCol; set => _showChannelsCol = value; }
		public bool ShowContactsCol { get => _showContactsCol; set => _showContactsCol = value; }
		public bool ShowFamilyNameCol { get => _showFamilyNameCol; set => _showFamilyNameCol = value; }
		public bool ShowDocPathCol { get => _showDocPathCol; set => _showDocPathCol = value; }
		public bool ShowDocPathDestCol { get => _showDocPathDestCol; set => _showDocPathDestCol = value; }
		public bool ShowDriveCol { get => _showDriveCol; set => _showDriveCol = value; }
		public bool ShowExportNameCol { get => _showExportNameCol; set => _showExportNameCol = value; }
		public bool ShowImportNameCol { get => _showImportNameCol; set => _showImportNameCol = value; }
		public bool ShowMailCol { get => _showMailCol; set => _showMailCol = value; }
		public bool ShowGivenNameCol { get => _showGivenNameCol; set => _showGivenNameCol = value; }
		public bool ShowNotesCol { get => _showNotesCol; set => _showNotesCol = value; }
		public bool ShowPasswordCol { get => _showPasswordCol; set => _showPasswordCol = value; }
		public bool ShowSitesCol { get => _showSitesCol; set => _showSitesCol = value; }
		public bool ShowTasksCol { get => _showTasksCol; set => _showTasksCol = value; }
		public bool ShowLinksParserCol { get => _showLinksParserCol; set => _showLinksParserCol = value; }

		/// <summary>
		/// Always builds seventeen entries, and entry i matches case i in
		/// SetPropertiesFromBitArray, which keeps encoding and decoding symmetric.
		/// </summary>
		public BitArray GetBitArrayFromProperties
		{
			get
			{
				var bitArray = new BitArray(new bool[]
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
					ShowTasksCol,
					ShowLinksParserCol
				});

				return bitArray;
			}
		}

		/// <summary>
		/// This is the form written to storage. Passing it back to the int constructor restores
		/// these flags only if BitArrayHelper's two conversions undo each other.
		/// </summary>
		public int GetIntegerValueOfBitArray => BitArrayHelper.BitArrayToInt(GetBitArrayFromProperties);

		private void SetPropertiesFromBitArray(BitArray bits)
		{
			// Links parser is set to shown before the loop, so an array too short to reach index
			// 16 still shows it. Every other flag the array does not reach keeps its earlier
			// value, which is false when called from a constructor. Example: bits [true, false,
			// true] show archive path, channels and links parser and hide the rest.
			ShowLinksParserCol = true;

			for (int i = 0; i < bits.Length; i++)
			{
				// Indices past 16 match no case and are ignored, so extra bits change nothing.
				switch (i)
				{
					case 0: ShowArchivePathCol = bits[i]; break;
					case 1: ShowCalendarCol = bits[i]; break;
					case 2: ShowChannelsCol = bits[i]; break;
					case 3: ShowContactsCol = bits[i]; break;
					case 4: ShowFamilyNameCol = bits[i]; break;
					case 5: ShowDocPathCol = bits[i]; break;
					case 6: ShowDocPathDestCol = bits[i]; break;
					case 7: ShowDriveCol = bits[i]; break;
					case 8: ShowExportNameCol = bits[i]; break;
					case 9: ShowImportNameCol = bits[i]; break;
					case 10: ShowMailCol = bits[i]; break;
					case 11: ShowGivenNameCol = bits[i]; break;
					case 12: ShowNotesCol = bits[i]; break;
					case 13: ShowPasswordCol = bits[i]; break;
					case 14: ShowSitesCol = bits[i]; break;
					case 15: ShowTasksCol = bits[i]; break;
					case 16: ShowLinksParserCol = bits[i]; break;
				}
			}
		}
	}

}
