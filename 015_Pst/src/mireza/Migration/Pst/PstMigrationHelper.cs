/*
 * Stateless rules for PST folders and items: which folders and item classes are exported, what
 * type a folder has, and what target and source names it gets. The exporter passes the parent's
 * FolderInfo for each child folder, so types and names are derived from the parent down the tree.
 * Special folders are recognised only directly under the root, by exact display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Pst.Wrappers;
using NLog;

namespace mireza.Migration.Pst
{
	public class PstMigrationHelper
	{
		public const string PERSONAL_FOLDER_NAME = "Personal Folders";

		private static readonly Logger logger = LogManager.GetLogger("main");

		/// <summary>
		/// Checked against folder container classes by exact match, and against item message
		/// classes by exact match or a dotted extension of an entry. Both lookups scan the set so
		/// that case is ignored.
		/// </summary>
		private static readonly HashSet<string> ValidPstContainerClasses = new HashSet<string>
		{
			"IPF.Note", "IPF.Appointment", "IPF.Contact", "IPF.Task", "IPF.StickyNote", "IPF.Journal", "IPM.Note.Rules.OofTemplate.Microsoft", "IPM.Schedule.Meeting.Request", "IPM.Schedule.Meeting.Canceled", "IPM.Schedule.Meeting.Resp.Pos",
			"IPM.Schedule.Meeting.Resp.Neg", "IPM.Schedule.Meeting.Resp.Tent"
		};

		internal static bool FolderIsValid(Configuration configuration, IFolderWrapper folder)
		{
			PstFolder folder2 = new PstFolder(folder.DisplayName, folder.ContainerClass);
			return PstFolderIsValid(configuration, folder2);
		}

		/// <summary>
		/// Folders with no name are rejected. A folder whose class is not listed is also rejected,
		/// except that a null or empty class is accepted when
		/// PstIncludeFolderWithMissingContainerClass is set.
		/// </summary>
		public static bool PstFolderIsValid(Configuration configuration, PstFolder folder)
		{
			if (string.IsNullOrEmpty(folder.Name))
			{
				logger.Debug("Ignoring items with no name.");
				return false;
			}
			if (!ValidPstContainerClasses.Any((string s) => string.Equals(s, folder.Class, StringComparison.InvariantCultureIgnoreCase)))
			{
				string folderClass = (string.IsNullOrEmpty(folder.Class) ? "null" : folder.Class);
				if (string.IsNullOrEmpty(folder.Class) && configuration.PstIncludeFolderWithMissingContainerClass)
				{
					logger.Debug("Allowing item " + folderClass + " because it is an old folders.");
					return true;
				}
				logger.Debug("Ignoring item " + folderClass + " because it is not in the supported list.");
				return false;
			}
			return true;
		}

		public static bool ItemIsValid(Independentsoft.Pst.Item item, Configuration configuration)
		{
			return PstItemIsValid(new PstItem(item.MessageClass, item.IsHidden, item.IsSystem), configuration);
		}

		public static bool PstItemIsValid(PstItem item, Configuration configuration)
		{
			if (item.IsHidden)
			{
				logger.Debug("Ignoring hidden items.");
				return false;
			}
			if (item.IsSystem)
			{
				logger.Debug("Ignoring system items.");
				return false;
			}
			if (!ItemClassIsSupported(item, configuration))
			{
				string itemClass = (string.IsNullOrEmpty(item.Class) ? "null" : item.Class);
				logger.Debug("Ignoring item " + itemClass + " because it is not in the supported list.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// A null class fails, and classes in PstExcludedItemTypes fail before the list is checked.
		/// For example, IPM.Schedule.Meeting.Resp.Pos.X passes as an extension of a listed class.
		/// </summary>
		private static bool ItemClassIsSupported(PstItem item, Configuration configuration)
		{
			if (item.Class == null)
			{
				return false;
			}
			if (configuration.PstExcludedItemTypes.Contains(item.Class))
			{
				return false;
			}
			return ValidPstContainerClasses.Any((string s) => string.Equals(s, item.Class, StringComparison.InvariantCultureIgnoreCase) || item.Class.StartsWith(s + ".", StringComparison.InvariantCultureIgnoreCase));
		}

		/// <summary>
		/// Junk and RSS folders are always refused. Any other type is mapped to a FolderLocation
		/// and the decision is left to FolderNameUtils.
		/// </summary>
		public static bool AllowFolderMigration(Configuration configuration, string folderName, PstFolderType folderType, PstFolderType parentFolderType)
		{
			if (folderType == PstFolderType.Junk || folderType == PstFolderType.Rss)
			{
				return false;
			}
			FolderLocation folderLocationFromType = GetFolderLocationFromType(folderType);
			return FolderNameUtils.AllowFolderMigration(configuration, folderName, folderLocationFromType);
		}

		/// <summary>
		/// True only for Inbox, Sent Items, Deleted Items and Drafts directly under the root.
		/// </summary>
		private static bool UseProvidedName(Configuration configuration, IFolderWrapper folder, PstFolderType parentFolderType)
		{
			if (parentFolderType != PstFolderType.Root)
			{
				return false;
			}
			switch (GetTopLevelFolderType(configuration, folder))
			{
			case PstFolderType.InboxMail:
			case PstFolderType.DeletedItems:
			case PstFolderType.SentItems:
			case PstFolderType.Draft:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Those special folders get an empty source name, so their children start a fresh path.
		/// For example, Inbox gives an empty name, Inbox/Projects gives Projects, and its child
		/// 2020 gives Projects/2020. A top-level Archive gives Archive.
		/// </summary>
		internal static string BuildSourceFolderName(Configuration configuration, IFolderWrapper folder, string parentFolderSourceName, PstFolderType parentFolderType)
		{
			if (UseProvidedName(configuration, folder, parentFolderType))
			{
				return string.Empty;
			}
			if (!string.IsNullOrEmpty(parentFolderSourceName))
			{
				return parentFolderSourceName + "/" + folder.DisplayName;
			}
			return folder.DisplayName;
		}

		public static string GetFolderNameForSourceComparison(Configuration configuration, IFolderWrapper folder, FolderInfo parentFolderInfo)
		{
			return BuildSourceFolderName(configuration, folder, parentFolderInfo.SourceName, parentFolderInfo.Type);
		}

		/// <summary>
		/// Returns empty unless archive naming is Archive or Personal. An empty root name makes
		/// migrated paths start at the top-level folder name.
		/// </summary>
		public static string GetRootFolderName(Configuration configuration)
		{
			if (configuration.PstArchiveNaming == PstArchiveNaming.Archive || configuration.PstArchiveNaming == PstArchiveNaming.Personal)
			{
				return configuration.PstArchiveLabel;
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds the target path from the parent's Name. With PrefixPersonalFolders and root label
		/// Archive, top-level Projects becomes Archive/Personal Folders/Projects while Inbox
		/// becomes Archive/Inbox. With an empty label it becomes Personal Folders/Projects, and
		/// children append to that path.
		/// </summary>
		public static string GetFolderNameForMigraton(Configuration configuration, IFolderWrapper folder, FolderInfo parentFolderInfo)
		{
			string parentPath = parentFolderInfo.Name;
			if (parentFolderInfo.Type == PstFolderType.Root && configuration.PrefixPersonalFolders && GetTopLevelFolderType(configuration, folder) == PstFolderType.PersonalMail)
			{
				if (string.IsNullOrEmpty(parentPath))
				{
					parentPath = "Personal Folders";
				}
				else
				{
					parentPath += "/Personal Folders";
				}
			}
			if (!string.IsNullOrEmpty(parentPath))
			{
				return parentPath + "/" + FolderName(folder);
			}
			return FolderName(folder);
		}

		private static string FolderName(IFolderWrapper folder)
		{
			// A slash becomes a dash so a display name cannot add a path level, and backslashes
			// are removed; Q1/Q2\x gives Q1-Q2x.
			return folder.DisplayName.Replace('/', '-').Replace("\\", string.Empty);
		}

		/// <summary>
		/// names is positional and indexed by the enum value. A list too short for that index falls
		/// back to the default, so an empty list gives all defaults.
		/// </summary>
		public static string GetSpecialFolderName(string defaultName, IList<string> names, PstSpecialFolderType folderType)
		{
			int index = (int)folderType;
			if (names.Count <= index)
			{
				return defaultName;
			}
			return names[index];
		}

		public static PstFolderType GetFolderType(Configuration configuration, IFolderWrapper folder, PstFolderType parentFolderType)
		{
			if (parentFolderType != PstFolderType.Root)
			{
				return GetChildFolderType(parentFolderType);
			}
			return GetTopLevelFolderType(configuration, folder);
		}

		/// <summary>
		/// Compares the display name exactly and case-sensitively against each configured or
		/// default name in turn. The first match wins, and anything else is PersonalMail.
		/// </summary>
		public static PstFolderType GetTopLevelFolderType(Configuration configuration, IFolderWrapper folder)
		{
			string specialFolderName = GetSpecialFolderName("Inbox", configuration.PstSpecialFolderNames, PstSpecialFolderType.Inbox);
			if (folder.DisplayName.Equals(specialFolderName))
			{
				return PstFolderType.InboxMail;
			}
			string specialFolderName2 = GetSpecialFolderName("Sent Items", configuration.PstSpecialFolderNames, PstSpecialFolderType.Sent);
			if (folder.DisplayName.Equals(specialFolderName2))
			{
				return PstFolderType.SentItems;
			}
			string specialFolderName3 = GetSpecialFolderName("Deleted Items", configuration.PstSpecialFolderNames, PstSpecialFolderType.Deleted);
			if (folder.DisplayName.Equals(specialFolderName3))
			{
				return PstFolderType.DeletedItems;
			}
			string specialFolderName4 = GetSpecialFolderName("Drafts", configuration.PstSpecialFolderNames, PstSpecialFolderType.Drafts);
			if (folder.DisplayName.Equals(specialFolderName4))
			{
				return PstFolderType.Draft;
			}
			string specialFolderName5 = GetSpecialFolderName("Junk E-mail", configuration.PstSpecialFolderNames, PstSpecialFolderType.Junk);
			if (folder.DisplayName.Equals(specialFolderName5))
			{
				return PstFolderType.Junk;
			}
			string specialFolderName6 = GetSpecialFolderName("RSS Feeds", configuration.PstSpecialFolderNames, PstSpecialFolderType.Rss);
			if (folder.DisplayName.Equals(specialFolderName6))
			{
				return PstFolderType.Rss;
			}
			return PstFolderType.PersonalMail;
		}

		/// <summary>
		/// Types carry down the tree. Sub-folders of Inbox, Sent, Deleted and personal folders get
		/// the Sub variant, children of Drafts stay Draft, and any other parent gives Unknown.
		/// </summary>
		public static PstFolderType GetChildFolderType(PstFolderType parentFolderType)
		{
			switch (parentFolderType)
			{
			case PstFolderType.InboxMail:
			case PstFolderType.InboxMailSub:
				return PstFolderType.InboxMailSub;
			case PstFolderType.SentItems:
			case PstFolderType.SentItemsSub:
				return PstFolderType.SentItemsSub;
			case PstFolderType.DeletedItems:
			case PstFolderType.DeletedItemsSub:
				return PstFolderType.DeletedItemsSub;
			case PstFolderType.PersonalMail:
			case PstFolderType.PersonalMailSub:
				return PstFolderType.PersonalMailSub;
			case PstFolderType.Draft:
				return PstFolderType.Draft;
			default:
				return PstFolderType.Unknown;
			}
		}

		/// <summary>
		/// PersonalMail, Unknown and any other type not listed map to None.
		/// </summary>
		public static FolderLocation GetFolderLocationFromType(PstFolderType folderType)
		{
			switch (folderType)
			{
			case PstFolderType.InboxMail:
			case PstFolderType.InboxMailSub:
				return FolderLocation.Inbox;
			case PstFolderType.SentItems:
			case PstFolderType.SentItemsSub:
				return FolderLocation.Sent;
			case PstFolderType.Draft:
				return FolderLocation.Draft;
			case PstFolderType.DeletedItems:
			case PstFolderType.DeletedItemsSub:
				return FolderLocation.Deleted;
			default:
				return FolderLocation.None;
			}
		}
	}
}
