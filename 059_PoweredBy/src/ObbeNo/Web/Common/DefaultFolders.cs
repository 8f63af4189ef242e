/*
 * Holds standard PST special folder names and two preset lists drawn from them. A helper turns any
 * list of names into name/value pairs.
 */
using System.Collections.Generic;
using System.Linq;
using mireza.Common;

namespace PoweredBy.Web.Common
{
	/// <summary>
	/// Pst special folder names constatnt.
	/// Names take from Sender bor pst exporting.
	/// </summary>
	public static class DefaultFolders
	{
		public const string STR_SPECIAL_FOLDER_INBOX = "Inbox";
		public const string STR_SPECIAL_FOLDER_NOTES = "Notes";
		public const string STR_SPECIAL_FOLDER_DRAFTS = "Drafts";
		public const string STR_SPECIAL_FOLDER_DELETED_ITEMS = "Deleted Items";
		public const string STR_SPECIAL_FOLDER_TRASH = "Trash";
		public const string STR_SPECIAL_FOLDER_SENT_ITEMS = "Sent Items";
		public const string STR_SPECIAL_FOLDER_JUNK = "Junk E-Mail";
		public const string STR_SPECIAL_FOLDER_RSS = "RSS Feeds";
		public const string STR_SPECIAL_FOLDER_CONTACTS = "Contacts";
		public const string STR_SPECIAL_FOLDER_TASKS = "Tasks";
		public const string STR_SPECIAL_FOLDER_CALENDAR = "Calendar";

		/// <summary>
		/// Ten names; Deleted Items is included here and Trash is left out.
		/// </summary>
		public static List<string> DEFAULT_PST_FOLDERS_LIST = new List<string>() {
			STR_SPECIAL_FOLDER_INBOX,
			STR_SPECIAL_FOLDER_NOTES,
			STR_SPECIAL_FOLDER_DRAFTS,
			STR_SPECIAL_FOLDER_DELETED_ITEMS,
			STR_SPECIAL_FOLDER_SENT_ITEMS,
			STR_SPECIAL_FOLDER_JUNK,
			STR_SPECIAL_FOLDER_RSS,
			STR_SPECIAL_FOLDER_CONTACTS,
			STR_SPECIAL_FOLDER_TASKS,
			STR_SPECIAL_FOLDER_CALENDAR
		};

		/// <summary>
		/// Four names, using Trash where the PST list uses Deleted Items.
		/// </summary>
		public static List<string> DEFAULT_MAIL_ARCHIVE_FOLDERS_LIST = new List<string>() {
			STR_SPECIAL_FOLDER_INBOX,
			STR_SPECIAL_FOLDER_NOTES,
			STR_SPECIAL_FOLDER_DRAFTS,
			STR_SPECIAL_FOLDER_TRASH
		};

		/// <summary>
		/// Each name becomes one pair whose Name and Value are both that name, in list order, with
		/// duplicates kept. For example, ["Inbox", "Trash"] gives two pairs, the first with Name =
		/// Value = "Inbox". An empty list gives an empty result, and a null list throws when Count
		/// is read.
		/// </summary>
		public static List<NameValueStringPair> GetSpecialFolderNames(List<string> foldersList)
		{
			List<NameValueStringPair> pairs = new List<NameValueStringPair>();

			for (int i = 0; i < foldersList.Count; i++)
			{
				var pair = new NameValueStringPair();
				pair.Name = foldersList[i];
				pair.Value = foldersList[i];
				pairs.Add(pair);
			}

			return pairs;
		}
	}
}
