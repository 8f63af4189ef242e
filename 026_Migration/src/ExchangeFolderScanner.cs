/*
 * Maps the folders of an Exchange mailbox, archive or public folder tree for a migration run, and
 * on import also indexes the items already there so they can be checked for duplicates. It also
 * finds or creates destination folders by path. BeginImportScan or BeginExportScan sets the source
 * root and the logger, then calls GetKnownSourceFolders, which reads the well-known folders' ids
 * and names and walks the folder tree through CacheFolder, CacheChildFolders and CacheChildFolder.
 * That walk fills _wellKnownFolders, the per-type folder caches and _reservedFolderNames, and on
 * import it fills the item hashtables through IndexMessages. The folder getters, the Contains
 * checks and the GetOrCreate methods only read or extend that state, so a Begin*Scan call has to
 * come first. CreateFolderWithRetry can empty every cache and rescan partway through an import.
 */
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BasicFolderType = mireza.Migration.Core.BasicFolderType;
using Configuration = mireza.Migration.Core.Configuration;
using ExchangeFolder = mireza.Migration.ExchangeWS.ExchangeFolder;
using ExchangeServerException = mireza.Migration.ExchangeWS.ExchangeServerException;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using ExchangeWSExporterException = mireza.Migration.ExchangeWS.ExchangeWSExporterException;
using ExchangeWSImporterException = mireza.Migration.ExchangeWS.ExchangeWSImporterException;
using ExportChatMessage = mireza.Migration.Core.ExportChatMessage;
using InternalCalendar = mireza.Migration.Core.InternalCalendar;
using PlatformHelper = mireza.Migration.Core.PlatformHelper;
using RecoverableItemsMigration = mireza.Migration.Core.RecoverableItemsMigration;
using StringExtensions = mireza.Common.StringExtensions;
using StringUtil = mireza.Common.StringUtil;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

/// <summary>
/// Every piece of state belongs to one instance except Log, which is static. Each Begin*Scan call
/// replaces Log, so all instances log through whichever logger was assigned last.
/// </summary>
internal sealed class ExchangeFolderScanner
{
	/// <summary>
	/// Named extended properties passed as the second property path to IndexMessages. FindItem
	/// returns only items on which this property exists, and its value becomes the item's index key
	/// unless a later path supplies one.
	/// </summary>
	public static PropertyName appointmentClassProperty = new PropertyName(ResourceTextLookup.LookupString(-1681640955));

	public static PropertyName contactClassProperty = new PropertyName(ResourceTextLookup.LookupString(-1681638137));

	public static PropertyName distributionListClassProperty = new PropertyName(ResourceTextLookup.LookupString(-1681637690));

	public static PropertyName taskClassProperty = new PropertyName(ResourceTextLookup.LookupString(-1681603838));

	public static PropertyName noteClassProperty = new PropertyName(ResourceTextLookup.LookupString(-1681603665));

	/// <summary>
	/// For mail this property is the third path. When an item has a value for it, that value
	/// replaces the internet message id as the index key.
	/// </summary>
	public static PropertyName messageSubjectProperty = new PropertyName(ResourceTextLookup.LookupString(-1681603838));

	/// <summary>
	/// For mail this property is the fourth path. Its value is used as the index key only when the
	/// third path has no value.
	/// </summary>
	public static PropertyName messageThreadProperty = new PropertyName(ResourceTextLookup.LookupString(-1681604008));

	public static PropertyId taskRecurrenceProperty = new PropertyId(33_046, StandardPropertySet.Task, MapiPropertyType.Binary);

	/// <summary>
	/// Assigned only in BeginImportScan and BeginExportScan. GetOrCreateFolderByPath,
	/// GetOrCreateNamedFolder and the Get*Folder methods all log before doing anything else, so one
	/// of those Begin calls must have run first.
	/// </summary>
	private static NLog.Logger Log;

	/// <summary>
	/// Wrapper through which every server call in this class is made: folder lookups, FindFolder
	/// and FindItem paging, folder creation, and fetching contacts and distribution lists.
	/// </summary>
	private readonly ExchangeService ews;

	/// <summary>
	/// Its ProcessMail, ProcessCalendar, ProcessContacts, ProcessTasks, ProcessNotes and
	/// ProcessChannels flags decide which folder classes the scan caches and indexes.
	/// </summary>
	private readonly UserConfiguration runConfig;

	/// <summary>
	/// Unlike the other well-known ids this one is kept as a FolderId object, so IsRootFolder is
	/// given its .Id through a null-conditional access.
	/// </summary>
	private FolderId _inboxFolderId;

	/// <summary>
	/// Display names read from the server during the scan. They serve as cache aliases, as reserved
	/// names and, under the archive root, as path prefixes in GetOrCreateNamedFolder.
	/// </summary>
	private string _inboxFolderName;

	private string _sentItemsFolderId;

	private string _sentItemsFolderName;

	private string _deletedItemsFolderId;

	private string _deletedItemsFolderName;

	private string _draftsFolderId;

	private string _draftsFolderName;

	private string _outboxFolderId;

	private string _outboxFolderName;

	private string _junkEmailFolderId;

	private string _junkEmailFolderName;

	private string _calendarFolderId;

	private string _calendarFolderName;

	private string _contactsFolderId;

	private string _contactsFolderName;

	private string _tasksFolderId;

	private string _tasksFolderName;

	private string _notesFolderId;

	private string _notesFolderName;

	/// <summary>
	/// Despite its name, this pair is filled from StandardFolder.RecoverableItemsRoot in
	/// GetKnownSourceFolders. CacheFolder uses it to recognise the recoverable-items root.
	/// </summary>
	private string _archiveFolderId;

	private string _archiveFolderName;

	private Configuration config;

	/// <summary>
	/// Every folder chosen for migration, each with its BasicFolderType and a Name that is a path
	/// or display name. GetStandardFoldersByType and SelectFoldersByNameAndType read it in
	/// insertion order. Only AddToFoldersToMigrate checks for an existing entry before adding.
	/// </summary>
	private readonly List<ExchangeFolder> _wellKnownFolders = new List<ExchangeFolder>();

	/// <summary>
	/// Lower-cased display names of non-mail folders: the well-known contacts, calendar, notes,
	/// tasks and outbox names, plus every top-level folder whose class matched no branch. A mail
	/// path equal to one of these gets a suffix appended so it does not collide. Only the keys are
	/// ever read.
	/// </summary>
	private readonly Dictionary<string, FolderId> _reservedFolderNames = new Dictionary<string, FolderId>();

	/// <summary>
	/// Stays at MessageFolderRoot until a Begin*Scan call sets it. Path prefixes, mailbox binding
	/// and root-folder matching all depend on this value.
	/// </summary>
	private StandardFolder _sourceStandardFolder = StandardFolder.MessageFolderRoot;

	/// <summary>
	/// Maps a lower-cased folder path or alias to its FolderId. The import scan fills it, and
	/// GetOrCreate* consult it and add each folder they create, so a path is resolved on the server
	/// only once.
	/// </summary>
	private Dictionary<string, FolderId> _folderCache = new Dictionary<string, FolderId>();

	/// <summary>
	/// Per-type caches keyed by lower-cased display name. The main folder of each type is also
	/// stored under one fixed looked-up key, which the matching Get*Folder method checks first.
	/// </summary>
	private Dictionary<string, FolderId> _calendarFolderCache = new Dictionary<string, FolderId>();

	private Dictionary<string, FolderId> _contactsFolderCache = new Dictionary<string, FolderId>();

	private Dictionary<string, FolderId> _tasksFolderCache = new Dictionary<string, FolderId>();

	private Dictionary<string, FolderId> _notesFolderCache = new Dictionary<string, FolderId>();

	/// <summary>
	/// Item indexes filled only during an import scan. Keys come from CacheIndexedItem. Values are
	/// item id strings, except in the contact and distribution-list tables, which hold the fetched
	/// objects.
	/// </summary>
	private Hashtable _mailItemTable = new Hashtable();

	private Hashtable _appointmentTable = new Hashtable();

	private Hashtable _taskTable = new Hashtable();

	private Hashtable _noteTable = new Hashtable();

	private Hashtable _distributionListTable = new Hashtable();

	private Hashtable _contactTable = new Hashtable();

	/// <summary>
	/// Only stores its dependencies. Nothing is read from the server until BeginImportScan or
	/// BeginExportScan is called.
	/// </summary>
	public ExchangeFolderScanner(Configuration config, ExchangeService ews, UserConfiguration runConfig)
	{
		this.config = config;
		this.ews = ews;
		this.runConfig = runConfig;
	}

	public StandardFolder GetSourceStandardFolder()
	{
		return _sourceStandardFolder;
	}

	public void SetSourceStandardFolder(StandardFolder sourceStandardFolder)
	{
		_sourceStandardFolder = sourceStandardFolder;
	}

	public FolderId GetInboxFolderId()
	{
		return _inboxFolderId;
	}

	public void SetInboxFolderId(FolderId inboxFolderId)
	{
		_inboxFolderId = inboxFolderId;
	}

	public string GetInboxFolderName()
	{
		return _inboxFolderName;
	}

	public void SetInboxFolderName(string inboxFolderName)
	{
		_inboxFolderName = inboxFolderName;
	}

	public string GetSentItemsFolderId()
	{
		return _sentItemsFolderId;
	}

	public void SetSentItemsFolderId(string sentItemsFolderId)
	{
		_sentItemsFolderId = sentItemsFolderId;
	}

	public string GetSentItemsFolderName()
	{
		return _sentItemsFolderName;
	}

	public void SetSentItemsFolderName(string sentItemsFolderName)
	{
		_sentItemsFolderName = sentItemsFolderName;
	}

	public string GetDeletedItemsFolderId()
	{
		return _deletedItemsFolderId;
	}

	public void SetDeletedItemsFolderId(string deletedItemsFolderId)
	{
		_deletedItemsFolderId = deletedItemsFolderId;
	}

	public string GetDeletedItemsFolderName()
	{
		return _deletedItemsFolderName;
	}

	public void SetDeletedItemsFolderName(string deletedItemsFolderName)
	{
		_deletedItemsFolderName = deletedItemsFolderName;
	}

	public string GetDraftsFolderId()
	{
		return _draftsFolderId;
	}

	public void SetDraftsFolderId(string draftsFolderId)
	{
		_draftsFolderId = draftsFolderId;
	}

	public string GetDraftsFolderName()
	{
		return _draftsFolderName;
	}

	public void SetDraftsFolderName(string draftsFolderName)
	{
		_draftsFolderName = draftsFolderName;
	}

	public string GetOutboxFolderId()
	{
		return _outboxFolderId;
	}

	public void SetOutboxFolderId(string outboxFolderId)
	{
		_outboxFolderId = outboxFolderId;
	}

	public string GetOutboxFolderName()
	{
		return _outboxFolderName;
	}

	public void SetOutboxFolderName(string outboxFolderName)
	{
		_outboxFolderName = outboxFolderName;
	}

	public string GetJunkEmailFolderId()
	{
		return _junkEmailFolderId;
	}

	public void SetJunkEmailFolderId(string junkEmailFolderId)
	{
		_junkEmailFolderId = junkEmailFolderId;
	}

	public string GetJunkEmailFolderName()
	{
		return _junkEmailFolderName;
	}

	public void SetJunkEmailFolderName(string junkEmailFolderName)
	{
		_junkEmailFolderName = junkEmailFolderName;
	}

	public string GetCalendarFolderId()
	{
		return _calendarFolderId;
	}

	public void SetCalendarFolderId(string calendarFolderId)
	{
		_calendarFolderId = calendarFolderId;
	}

	public string GetCalendarFolderName()
	{
		return _calendarFolderName;
	}

	public void SetCalendarFolderName(string calendarFolderName)
	{
		_calendarFolderName = calendarFolderName;
	}

	public string GetContactsFolderId()
	{
		return _contactsFolderId;
	}

	public void SetContactsFolderId(string contactsFolderId)
	{
		_contactsFolderId = contactsFolderId;
	}

	public string GetContactsFolderName()
	{
		return _contactsFolderName;
	}

	public void SetContactsFolderName(string contactsFolderName)
	{
		_contactsFolderName = contactsFolderName;
	}

	public string GetTasksFolderId()
	{
		return _tasksFolderId;
	}

	public void SetTasksFolderId(string tasksFolderId)
	{
		_tasksFolderId = tasksFolderId;
	}

	public string GetTasksFolderName()
	{
		return _tasksFolderName;
	}

	public void SetTasksFolderName(string tasksFolderName)
	{
		_tasksFolderName = tasksFolderName;
	}

	public string GetNotesFolderId()
	{
		return _notesFolderId;
	}

	public void SetNotesFolderId(string notesFolderId)
	{
		_notesFolderId = notesFolderId;
	}

	public string GetNotesFolderName()
	{
		return _notesFolderName;
	}

	public void SetNotesFolderName(string notesFolderName)
	{
		_notesFolderName = notesFolderName;
	}

	public string GetArchiveFolderId()
	{
		return _archiveFolderId;
	}

	public void SetArchiveFolderId(string archiveFolderId)
	{
		_archiveFolderId = archiveFolderId;
	}

	public string GetArchiveFolderName()
	{
		return _archiveFolderName;
	}

	public void SetArchiveFolderName(string archiveFolderName)
	{
		_archiveFolderName = archiveFolderName;
	}

	public Dictionary<string, FolderId> GetFolderCache()
	{
		return _folderCache;
	}

	/// <summary>
	/// Replaces the reference rather than copying. A dictionary passed in here is the one that
	/// ClearAllFolderCaches and the scan later empty and fill.
	/// </summary>
	public void SetFolderCache(Dictionary<string, FolderId> folderCache)
	{
		_folderCache = folderCache;
	}

	public Dictionary<string, FolderId> GetCalendarFolderCache()
	{
		return _calendarFolderCache;
	}

	public void SetCalendarFolderCache(Dictionary<string, FolderId> calendarFolderCache)
	{
		_calendarFolderCache = calendarFolderCache;
	}

	public Dictionary<string, FolderId> GetContactsFolderCache()
	{
		return _contactsFolderCache;
	}

	public void SetContactsFolderCache(Dictionary<string, FolderId> contactsFolderCache)
	{
		_contactsFolderCache = contactsFolderCache;
	}

	public Dictionary<string, FolderId> GetTasksFolderCache()
	{
		return _tasksFolderCache;
	}

	public void SetTasksFolderCache(Dictionary<string, FolderId> tasksFolderCache)
	{
		_tasksFolderCache = tasksFolderCache;
	}

	public Dictionary<string, FolderId> GetNotesFolderCache()
	{
		return _notesFolderCache;
	}

	public void SetNotesFolderCache(Dictionary<string, FolderId> notesFolderCache)
	{
		_notesFolderCache = notesFolderCache;
	}

	public Hashtable GetMailItemTable()
	{
		return _mailItemTable;
	}

	public void SetMailItemTable(Hashtable mailItemTable)
	{
		_mailItemTable = mailItemTable;
	}

	public Hashtable GetAppointmentTable()
	{
		return _appointmentTable;
	}

	public void SetAppointmentTable(Hashtable appointmentTable)
	{
		_appointmentTable = appointmentTable;
	}

	public Hashtable GetTaskTable()
	{
		return _taskTable;
	}

	public void SetTaskTable(Hashtable taskTable)
	{
		_taskTable = taskTable;
	}

	public Hashtable GetNoteTable()
	{
		return _noteTable;
	}

	public void SetNoteTable(Hashtable noteTable)
	{
		_noteTable = noteTable;
	}

	public Hashtable GetDistributionListTable()
	{
		return _distributionListTable;
	}

	public void SetDistributionListTable(Hashtable distributionListTable)
	{
		_distributionListTable = distributionListTable;
	}

	public Hashtable GetContactTable()
	{
		return _contactTable;
	}

	public void SetContactTable(Hashtable contactTable)
	{
		_contactTable = contactTable;
	}

	/// <summary>
	/// The lookup key is StringUtil.GetTagOrMd5(messageId), not the raw id, so the tables match
	/// only when their keys are stored in that same form. The other Contains methods follow the
	/// same rule for their own tables.
	/// </summary>
	public bool ContainsMailItem(string messageId)
	{
		return GetMailItemTable().ContainsKey(StringUtil.GetTagOrMd5(messageId));
	}

	public bool ContainsAppointment(string messageId)
	{
		return GetAppointmentTable().ContainsKey(StringUtil.GetTagOrMd5(messageId));
	}

	public bool ContainsTask(string messageId)
	{
		return GetTaskTable().ContainsKey(StringUtil.GetTagOrMd5(messageId));
	}

	public bool ContainsNote(string messageId)
	{
		return GetNoteTable().ContainsKey(StringUtil.GetTagOrMd5(messageId));
	}

	public bool ContainsContact(string messageId)
	{
		return GetContactTable().ContainsKey(StringUtil.GetTagOrMd5(messageId));
	}

	public bool ContainsDistributionList(string messageId)
	{
		return GetDistributionListTable().ContainsKey(StringUtil.GetTagOrMd5(messageId));
	}

	/// <summary>
	/// Empties every cache, table and folder list in place, so the next GetKnownSourceFolders
	/// starts from nothing. The well-known id and name fields are not reset; the rescan overwrites
	/// them. Only CreateFolderWithRetry calls this, immediately before a rescan.
	/// </summary>
	private void ClearAllFolderCaches()
	{
		GetMailItemTable().Clear();
		GetAppointmentTable().Clear();
		GetNoteTable().Clear();
		GetTaskTable().Clear();
		GetContactTable().Clear();
		GetDistributionListTable().Clear();
		_wellKnownFolders.Clear();
		GetFolderCache().Clear();
		_reservedFolderNames.Clear();
		GetCalendarFolderCache().Clear();
		GetContactsFolderCache().Clear();
		GetTasksFolderCache().Clear();
		GetNotesFolderCache().Clear();
	}

	/// <summary>
	/// True for the mail-like types, including RecoverableItems. CacheChildFolder uses it to treat
	/// a child with an empty folder class as mail, but only when the child sits under one of these
	/// types.
	/// </summary>
	public static bool IsMigratableFolderType(BasicFolderType folderType)
	{
		return folderType == BasicFolderType.Inbox || folderType == BasicFolderType.InboxFolder || folderType == BasicFolderType.Root || folderType == BasicFolderType.Mail || folderType == BasicFolderType.SentItems || folderType == BasicFolderType.DeletedItems || folderType == BasicFolderType.Drafts || folderType == BasicFolderType.RecoverableItems;
	}

	/// <summary>
	/// Gathers the mail-type folders from the last scan, grouped by type in the order written here.
	/// The recoverable items come first, then root and mail folders, then Inbox and its subfolders,
	/// Drafts, Deleted Items and Sent Items. Within each group the scan order is kept.
	/// </summary>
	public List<ExchangeFolder> GetMailFolders()
	{
		List<ExchangeFolder> result = new List<ExchangeFolder>();
		result.AddRange(GetStandardFoldersByType(BasicFolderType.RecoverableItems));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Root));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Mail));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Inbox));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.InboxFolder));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Drafts));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.DeletedItems));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.DeletedItems));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.SentItems));
		return result;
	}

	/// <summary>
	/// Returns the calendar-type entries found by the last scan.
	/// </summary>
	public List<ExchangeFolder> GetCalendarFolders()
	{
		List<ExchangeFolder> result = new List<ExchangeFolder>();
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Calendar));
		if (config.MigrateAllCalendars)
		{
			result.AddRange(GetStandardFoldersByType(BasicFolderType.Calendar));
		}
		return result;
	}

	public List<ExchangeFolder> GetContactFolders()
	{
		List<ExchangeFolder> result = new List<ExchangeFolder>();
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Contacts));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Contacts));
		return result;
	}

	public List<ExchangeFolder> GetTaskFolders()
	{
		List<ExchangeFolder> result = new List<ExchangeFolder>();
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Tasks));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Tasks));
		return result;
	}

	public List<ExchangeFolder> GetNoteFolders()
	{
		List<ExchangeFolder> result = new List<ExchangeFolder>();
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Notes));
		result.AddRange(GetStandardFoldersByType(BasicFolderType.Notes));
		return result;
	}

	/// <summary>
	/// Does a linear filter of _wellKnownFolders that keeps scan order. It returns an empty list
	/// when nothing matches or when no scan has run.
	/// </summary>
	private List<ExchangeFolder> GetStandardFoldersByType(BasicFolderType standardFolderType)
	{
		List<ExchangeFolder> retVal = new List<ExchangeFolder>();
		foreach (ExchangeFolder current in _wellKnownFolders)
		{
			if (current.FolderType == standardFolderType)
			{
				retVal.Add(current);
			}
		}
		return retVal;
	}

	/// <summary>
	/// The source root has to be set before the scan, because GetKnownSourceFolders,
	/// GetStandardFolderId and IsRootFolder all read it. Passing true makes the scan fill
	/// _folderCache with lower-cased paths and index existing items.
	/// </summary>
	public void BeginImportScan(StandardFolder v)
	{
		SetSourceStandardFolder(v);
		Log = LogManager.GetLogger(ResourceTextLookup.LookupString(-1681596621));
		Log.Debug(ResourceTextLookup.LookupString(-1681596658), v);
		GetKnownSourceFolders(true);
	}

	/// <summary>
	/// Passing false builds only the folder list. No items are indexed, the folder-path cache is
	/// not filled, and display names keep their case.
	/// </summary>
	public void BeginExportScan(StandardFolder v)
	{
		SetSourceStandardFolder(v);
		Log = LogManager.GetLogger(ResourceTextLookup.LookupString(-1681596171));
		Log.Debug(ResourceTextLookup.LookupString(-1681596208), v);
		GetKnownSourceFolders(false);
	}

	/// <summary>
	/// Resolves a path to a FolderId, creating any missing folders. It accepts only
	/// BasicFolderType.Root and throws for any other type. New top-level folders go under the
	/// public folders root, and creation goes through CreateFolderWithRetry.
	/// </summary>
	public FolderId GetOrCreateFolderByPath(string folderPath, BasicFolderType wellKnownFolderType)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681596233), folderPath);
		string fullPath = string.Empty;
		string folderClass = ResourceTextLookup.LookupString(-1681649781);
		// When the source is the public root and nesting is configured with a name, every path not
		// already under that name is placed beneath it.
		if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot && config.ExchangeWsNestPublic && !string.IsNullOrEmpty(config.ExchangeWsNestedPublicName) && !folderPath.StartsWith(config.ExchangeWsNestedPublicName))
		{
			fullPath = config.ExchangeWsNestedPublicName;
		}
		// A separator is added only when a prefix was chosen, folderPath is non-empty and
		// folderPath does not already begin with the prefix. With prefix N and folderPath A,
		// fullPath becomes N, the separator, then A. With an empty folderPath, fullPath is just N.
		if (!string.IsNullOrEmpty(folderPath) && !folderPath.StartsWith(fullPath) && !string.IsNullOrEmpty(fullPath))
		{
			fullPath += ResourceTextLookup.LookupString(-1681653717);
		}
		fullPath += folderPath;
		Dictionary<string, FolderId> folderCache;
		if (wellKnownFolderType == BasicFolderType.Root)
		{
			// The suffix is added before the cache lookup, so the suffixed path is the key under
			// which this folder is cached and found again.
			if (_reservedFolderNames.ContainsKey(fullPath.ToLowerInvariant()))
			{
				fullPath += ResourceTextLookup.LookupString(-1681596318);
			}
			folderCache = GetFolderCache();
		}
		else
		{
			throw new ExchangeWSImporterException(ResourceTextLookup.LookupString(-1681596301) + wellKnownFolderType.ToString());
		}
		// Every cache key is lower-cased, so two paths that differ only in case resolve to the
		// same folder.
		if (folderCache.ContainsKey(fullPath.ToLowerInvariant()))
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681596326), fullPath);
			return folderCache[fullPath.ToLowerInvariant()];
		}
		// A nested path is split at its last separator. The parent is resolved recursively first,
		// so missing ancestors are created from the top down. For A, B, C joined by separators, A
		// is created under the public root, then B inside A, then C inside B, and each level is
		// cached on the way.
		if (fullPath.Contains(ResourceTextLookup.LookupString(-1681653717)))
		{
			string parentPath = fullPath.Substring(0, fullPath.LastIndexOf(ResourceTextLookup.LookupString(-1681653717)));
			string leafName = fullPath.Substring(fullPath.LastIndexOf(ResourceTextLookup.LookupString(-1681653717)) + 1);
			Log.Debug(ResourceTextLookup.LookupString(-1681596388), parentPath);
			Log.Debug(ResourceTextLookup.LookupString(-1681595957), leafName);
			FolderId parentFolderId = GetOrCreateFolderByPath(parentPath, BasicFolderType.Root);
			if (parentFolderId == null)
			{
				throw new ExchangeWSImporterException(string.Format(ResourceTextLookup.LookupString(-1681595972), folderPath));
			}
			// A path that ends with a separator has an empty leaf. Such a path resolves to its
			// parent and nothing is created.
			if (string.IsNullOrEmpty(leafName))
			{
				Log.Debug(ResourceTextLookup.LookupString(-1681596045));
				return parentFolderId;
			}
			Log.Debug(ResourceTextLookup.LookupString(-1681596068), leafName, parentFolderId.Id);
			Folder newFolder = new Folder(leafName, folderClass);
			FolderId newFolderId = CreateFolderWithRetry(newFolder, fullPath, parentFolderId, wellKnownFolderType);
			// The check is needed because CreateFolderWithRetry may already have resolved and
			// cached this same path after a rescan, and Dictionary.Add would throw on that
			// duplicate key.
			if (!folderCache.ContainsKey(fullPath.ToLowerInvariant()))
			{
				folderCache.Add(fullPath.ToLowerInvariant(), newFolderId);
			}
			return newFolderId;
		}
		Log.Debug(ResourceTextLookup.LookupString(-1681595673), fullPath);
		// A path with no separator is created directly under the public folders root, whatever the
		// current source root is.
		FolderId topFolderId = CreateFolderWithRetry(new Folder(fullPath, folderClass), fullPath, new StandardFolderId(StandardFolder.PublicFoldersRoot), wellKnownFolderType);
		if (!folderCache.ContainsKey(fullPath.ToLowerInvariant()))
		{
			folderCache.Add(fullPath.ToLowerInvariant(), topFolderId);
		}
		return topFolderId;
	}

	/// <summary>
	/// Uses the current source root as the parent standard folder.
	/// </summary>
	public FolderId GetOrCreateNamedFolder(string folderPath, bool forInbox, bool forSentItems, bool forDeletedItems, bool forDrafts)
	{
		return GetOrCreateNamedFolder(folderPath, forInbox, forSentItems, forDeletedItems, forDrafts, GetSourceStandardFolder());
	}

	/// <summary>
	/// Resolves or creates a mail folder path under a standard folder, choosing a path prefix from
	/// the source root and the flags. The result is cached in _folderCache under the lower-cased
	/// full path. Nested parts recurse with the same flags and parent, and reserved names get the
	/// suffix at every level.
	/// </summary>
	public FolderId GetOrCreateNamedFolder(string folderPath, bool forInbox, bool forSentItems, bool forDeletedItems, bool forDrafts, StandardFolder parentFolder)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681595689), folderPath);
		string fullPath = string.Empty;
		if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot && config.ExchangeWsNestPublic && !string.IsNullOrEmpty(config.ExchangeWsNestedPublicName))
		{
			if (!folderPath.StartsWith(config.ExchangeWsNestedPublicName))
			{
				fullPath = config.ExchangeWsNestedPublicName;
			}
		}
		else
		{
			// Under the mailbox root the first true flag, checked in the order sent, inbox,
			// drafts, deleted, picks a fixed looked-up prefix. Under the archive root the display
			// names read by the scan are used instead. Under the recoverable-items root one fixed
			// prefix always applies. Any other root gets no prefix.
			switch (parentFolder)
			{
			case StandardFolder.MessageFolderRoot:
				if (forSentItems)
				{
					if (!folderPath.StartsWith(ResourceTextLookup.LookupString(-1681595794)))
					{
						fullPath = ResourceTextLookup.LookupString(-1681595794);
					}
				}
				else if (forInbox)
				{
					if (!folderPath.StartsWith(ResourceTextLookup.LookupString(-1681595815)))
					{
						fullPath = ResourceTextLookup.LookupString(-1681595815);
					}
				}
				else if (forDrafts)
				{
					if (!folderPath.StartsWith(ResourceTextLookup.LookupString(-1681595900)))
					{
						fullPath = ResourceTextLookup.LookupString(-1681595900);
					}
				}
				else if (forDeletedItems && !folderPath.StartsWith(ResourceTextLookup.LookupString(-1681595409)))
				{
					fullPath = ResourceTextLookup.LookupString(-1681595409);
				}
				break;
			case StandardFolder.ArchiveMessageFolderRoot:
				if (forSentItems)
				{
					if (!folderPath.StartsWith(GetSentItemsFolderName()))
					{
						fullPath = GetSentItemsFolderName();
					}
				}
				else if (forInbox)
				{
					if (!folderPath.StartsWith(GetInboxFolderName()))
					{
						fullPath = GetInboxFolderName();
					}
				}
				else if (forDrafts)
				{
					if (!folderPath.StartsWith(GetDraftsFolderName()))
					{
						fullPath = GetDraftsFolderName();
					}
				}
				else if (forDeletedItems && !folderPath.StartsWith(GetDeletedItemsFolderName()))
				{
					fullPath = GetDeletedItemsFolderName();
				}
				break;
			case StandardFolder.RecoverableItemsRoot:
				if (!folderPath.StartsWith(ResourceTextLookup.LookupString(-1681595773)))
				{
					fullPath = ResourceTextLookup.LookupString(-1681595773);
				}
				break;
			}
		}
		// Joins the prefix and the path with the same rule as GetOrCreateFolderByPath: a separator
		// goes in only when both parts are non-empty and the path is not already under the prefix.
		if (!string.IsNullOrEmpty(folderPath) && !folderPath.StartsWith(fullPath) && !string.IsNullOrEmpty(fullPath))
		{
			fullPath += ResourceTextLookup.LookupString(-1681653717);
		}
		fullPath += folderPath;
		if (_reservedFolderNames.ContainsKey(fullPath.ToLowerInvariant()))
		{
			fullPath += ResourceTextLookup.LookupString(-1681596318);
		}
		if (GetFolderCache().ContainsKey(fullPath.ToLowerInvariant()))
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681595430), fullPath);
			return GetFolderCache()[fullPath.ToLowerInvariant()];
		}
		if (fullPath.Contains(ResourceTextLookup.LookupString(-1681653717)))
		{
			string parentPath = fullPath.Substring(0, fullPath.LastIndexOf(ResourceTextLookup.LookupString(-1681653717)));
			string leafName = fullPath.Substring(fullPath.LastIndexOf(ResourceTextLookup.LookupString(-1681653717)) + 1);
			Log.Debug(ResourceTextLookup.LookupString(-1681596388), parentPath);
			Log.Debug(ResourceTextLookup.LookupString(-1681595957), leafName);
			// When the parent path is reserved, the parent is suffixed and fullPath is rebuilt
			// from it, so the cache key matches the folder the recursion will create.
			if (_reservedFolderNames.ContainsKey(parentPath.ToLowerInvariant()))
			{
				parentPath += ResourceTextLookup.LookupString(-1681596318);
				fullPath = parentPath + ResourceTextLookup.LookupString(-1681653717) + leafName;
				Log.Debug(ResourceTextLookup.LookupString(-1681595498), fullPath);
			}
			// The recursive call sees a parent path that already starts with the prefix, so it
			// adds no second prefix. It ends at the bare prefix, which the import scan caches
			// through CacheImportFolder when it finds that folder, so the real well-known folder
			// is returned.
			FolderId parentFolderId = GetOrCreateNamedFolder(parentPath, forInbox, forSentItems, forDeletedItems, forDrafts, parentFolder);
			if (parentFolderId == null)
			{
				throw new ExchangeWSImporterException(string.Format(ResourceTextLookup.LookupString(-1681595972), folderPath));
			}
			if (string.IsNullOrEmpty(leafName))
			{
				Log.Debug(ResourceTextLookup.LookupString(-1681596045));
				return parentFolderId;
			}
			// Suffixes every reserved segment of the path, not just the parent. The cache is then
			// checked again, because the mapped path may already be known.
			fullPath = mapFolderPath(fullPath);
			if (GetFolderCache().ContainsKey(fullPath.ToLowerInvariant()))
			{
				Log.Debug(ResourceTextLookup.LookupString(-1681595430), fullPath);
				return GetFolderCache()[fullPath.ToLowerInvariant()];
			}
			Log.Debug(ResourceTextLookup.LookupString(-1681596068), leafName, parentFolderId.Id);
			// Unlike GetOrCreateFolderByPath, this calls the server directly, with no stale-cache
			// retry.
			FolderId newFolderId = ews.CreateFolder(new Folder(leafName, ResourceTextLookup.LookupString(-1681649781)), parentFolderId);
			if (!GetFolderCache().ContainsKey(fullPath.ToLowerInvariant()))
			{
				GetFolderCache().Add(fullPath.ToLowerInvariant(), newFolderId);
			}
			return newFolderId;
		}
		Log.Debug(ResourceTextLookup.LookupString(-1681595644), fullPath);
		// A path with no separator is created directly inside the chosen standard folder of the
		// user's mailbox.
		FolderId topFolderId = ews.CreateFolderInStandardFolder(new Folder(fullPath, ResourceTextLookup.LookupString(-1681649781)), parentFolder);
		if (!GetFolderCache().ContainsKey(fullPath.ToLowerInvariant()))
		{
			GetFolderCache().Add(fullPath.ToLowerInvariant(), topFolderId);
		}
		return topFolderId;
	}

	/// <summary>
	/// Splits on the separator, dropping empty segments, and appends the suffix to each segment
	/// found in _reservedFolderNames. Replace works on the whole path string, so every occurrence
	/// of that segment's text gets the suffix. If an exception occurs, it is logged and the path is
	/// returned as mapped up to that point.
	/// </summary>
	private string mapFolderPath(string folderPath)
	{
		try
		{
			string[] segments = StringExtensions.Split(folderPath, ResourceTextLookup.LookupString(-1681653717), StringSplitOptions.RemoveEmptyEntries);
			foreach (string segment in segments)
			{
				if (_reservedFolderNames.ContainsKey(segment.ToLowerInvariant()))
				{
					string suffixedSegment = segment + ResourceTextLookup.LookupString(-1681596318);
					folderPath = folderPath.Replace(segment, suffixedSegment);
				}
			}
		}
		catch (Exception exception)
		{
			Log.Error(exception, ResourceTextLookup.LookupString(-1681595154), folderPath);
		}
		return folderPath;
	}

	/// <summary>
	/// For a ServiceRequestException the error text comes from its XML message, otherwise from the
	/// exception message. If that text contains one looked-up marker, the caches are treated as
	/// stale: all of them are cleared, an import scan runs again, and the path is resolved anew. A
	/// second marker becomes an importer exception with a fixed message. Any other failure is
	/// rethrown with its stack kept.
	/// </summary>
	private FolderId CreateFolderWithRetry(Folder newFolder, string folderName, FolderId parent, BasicFolderType folderTypeToCache)
	{
		try
		{
			return ews.CreateFolder(newFolder, parent);
		}
		catch (Exception ex)
		{
			string errorText = string.Empty;
			if (ex is ServiceRequestException)
			{
				errorText = ((ServiceRequestException)ex).XmlMessage;
			}
			else
			{
				errorText = ex.Message;
			}
			if (errorText.Contains(ResourceTextLookup.LookupString(-1681595216)))
			{
				ClearAllFolderCaches();
				GetKnownSourceFolders(true);
				return GetOrCreateFolderByPath(folderName, folderTypeToCache);
			}
			if (errorText.Contains(ResourceTextLookup.LookupString(-1681648064)))
			{
				throw new ExchangeWSImporterException(ResourceTextLookup.LookupString(-1681595256));
			}
			throw;
		}
	}

	/// <summary>
	/// InternalCalendar.MAIN_CALENDAR asks for the main calendar, which is cached under a fixed
	/// key. Any other value is looked up by its lower-cased name. On a miss, a calendar folder is
	/// created and cached under the name, and, for the main calendar, also under the fixed key.
	/// </summary>
	public FolderId GetCalendarFolder(string v)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681595268), v);
		string cacheKey = v.ToLower();
		bool isMainFolder = false;
		if (v.Equals(InternalCalendar.MAIN_CALENDAR))
		{
			if (GetCalendarFolderCache().ContainsKey(ResourceTextLookup.LookupString(-1681595351)))
			{
				return GetCalendarFolderCache()[ResourceTextLookup.LookupString(-1681595351)];
			}
			v = GetCalendarFolderName();
			isMainFolder = true;
		}
		else if (GetCalendarFolderCache().ContainsKey(cacheKey))
		{
			return GetCalendarFolderCache()[cacheKey];
		}
		// Under the archive root the main calendar is created at the archive root. Any other
		// calendar is created inside the main calendar, so the recursive call first makes sure the
		// main calendar exists.
		FolderId parent = GetStandardFolderId(StandardFolder.Calendar);
		if (GetSourceStandardFolder() == StandardFolder.ArchiveMessageFolderRoot)
		{
			parent = (isMainFolder ? GetStandardFolderId(StandardFolder.ArchiveMessageFolderRoot) : GetCalendarFolder(InternalCalendar.MAIN_CALENDAR));
		}
		FolderId folderId = createFolder(v, ResourceTextLookup.LookupString(-1681629214), parent);
		// cacheKey was taken from the name before it was replaced, so the main calendar ends up
		// under the sentinel's lower-cased form as well as under the fixed key.
		GetCalendarFolderCache()[cacheKey] = folderId;
		if (isMainFolder)
		{
			GetCalendarFolderCache()[ResourceTextLookup.LookupString(-1681595351)] = folderId;
		}
		return folderId;
	}

	/// <summary>
	/// Follows the same pattern as GetCalendarFolder. A looked-up sentinel name selects the main
	/// contacts folder, which is created under the contacts standard folder, or at the archive root
	/// for an archive source.
	/// </summary>
	public FolderId GetContactsFolder(string v)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681595372), v);
		string cacheKey = v.ToLower();
		bool isMainFolder = false;
		if (v.Equals(ResourceTextLookup.LookupString(-1681625442)))
		{
			if (GetContactsFolderCache().ContainsKey(ResourceTextLookup.LookupString(-1681594944)))
			{
				return GetContactsFolderCache()[ResourceTextLookup.LookupString(-1681594944)];
			}
			v = GetContactsFolderName();
			isMainFolder = true;
		}
		else if (GetContactsFolderCache().ContainsKey(cacheKey))
		{
			return GetContactsFolderCache()[cacheKey];
		}
		FolderId parent = GetStandardFolderId(StandardFolder.Contacts);
		if (GetSourceStandardFolder() == StandardFolder.ArchiveMessageFolderRoot)
		{
			parent = (isMainFolder ? GetStandardFolderId(StandardFolder.ArchiveMessageFolderRoot) : GetContactsFolder(ResourceTextLookup.LookupString(-1681625442)));
		}
		FolderId folderId = createFolder(v, ResourceTextLookup.LookupString(-1681649815), parent);
		GetContactsFolderCache()[cacheKey] = folderId;
		if (isMainFolder)
		{
			GetContactsFolderCache()[ResourceTextLookup.LookupString(-1681594944)] = folderId;
		}
		return folderId;
	}

	/// <summary>
	/// An empty name selects the main tasks folder, which is cached under a fixed key and created
	/// with the display name from the scan. Any other name is a task folder under the tasks
	/// standard folder, or under the main tasks folder when the source is the archive.
	/// </summary>
	public FolderId GetTasksFolder(string v)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681594965), v);
		string cacheKey = v.ToLower();
		bool isMainFolder = false;
		if (string.IsNullOrEmpty(v))
		{
			if (GetTasksFolderCache().ContainsKey(ResourceTextLookup.LookupString(-1681594988)))
			{
				return GetTasksFolderCache()[ResourceTextLookup.LookupString(-1681594988)];
			}
			v = GetTasksFolderName();
			isMainFolder = true;
		}
		else if (GetTasksFolderCache().ContainsKey(cacheKey))
		{
			return GetTasksFolderCache()[cacheKey];
		}
		FolderId parent = GetStandardFolderId(StandardFolder.Tasks);
		if (GetSourceStandardFolder() == StandardFolder.ArchiveMessageFolderRoot)
		{
			parent = (isMainFolder ? GetStandardFolderId(StandardFolder.ArchiveMessageFolderRoot) : GetTasksFolder(string.Empty));
		}
		FolderId folderId = createFolder(v, ResourceTextLookup.LookupString(-1681649766), parent);
		GetTasksFolderCache()[cacheKey] = folderId;
		if (isMainFolder)
		{
			GetTasksFolderCache()[ResourceTextLookup.LookupString(-1681594988)] = folderId;
		}
		return folderId;
	}

	/// <summary>
	/// Same as GetTasksFolder. When the scan recorded no notes folder name, a looked-up default
	/// name is used for the main notes folder.
	/// </summary>
	public FolderId GetNotesFolder(string v)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681595009), v);
		string cacheKey = v.ToLower();
		bool isMainFolder = false;
		if (string.IsNullOrEmpty(v))
		{
			if (GetNotesFolderCache().ContainsKey(ResourceTextLookup.LookupString(-1681595096)))
			{
				return GetNotesFolderCache()[ResourceTextLookup.LookupString(-1681595096)];
			}
			v = GetNotesFolderName() ?? ResourceTextLookup.LookupString(-1681597636);
			isMainFolder = true;
		}
		else if (GetNotesFolderCache().ContainsKey(cacheKey))
		{
			return GetNotesFolderCache()[cacheKey];
		}
		FolderId parent = GetStandardFolderId(StandardFolder.Notes);
		if (GetSourceStandardFolder() == StandardFolder.ArchiveMessageFolderRoot)
		{
			parent = (isMainFolder ? GetStandardFolderId(StandardFolder.ArchiveMessageFolderRoot) : GetNotesFolder(string.Empty));
		}
		FolderId folderId = createFolder(v, ResourceTextLookup.LookupString(-1681649797), parent);
		GetNotesFolderCache()[cacheKey] = folderId;
		if (isMainFolder)
		{
			GetNotesFolderCache()[ResourceTextLookup.LookupString(-1681595096)] = folderId;
		}
		return folderId;
	}

	/// <summary>
	/// Public folder ids carry no mailbox. Every other root is bound to ews.UserEmail, so calls
	/// address that user's own mailbox.
	/// </summary>
	public StandardFolderId GetStandardFolderId(StandardFolder f)
	{
		if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot)
		{
			return new StandardFolderId(f);
		}
		return new StandardFolderId(f, new Mailbox(ews.UserEmail));
	}

	private StandardFolderId GetStandardFolderId(StandardFolder f, string userEmail)
	{
		return new StandardFolderId(f, new Mailbox(userEmail));
	}

	/// <summary>
	/// Creates the folder straight away, with no caching and no retry. The caller stores the result
	/// in its own cache.
	/// </summary>
	private FolderId createFolder(string folderName, string classType, FolderId parent)
	{
		return ews.CreateFolder(new Folder(folderName, classType), parent);
	}

	/// <summary>
	/// Fills every scan structure for the current source root. First it reads the well-known
	/// folders' ids and names. Then it caches the recoverable-items root if that is included, and
	/// finally it walks the root's first-level children page by page. CacheFolder classifies each
	/// child and recurses into it.
	/// </summary>
	private void GetKnownSourceFolders(bool isImport)
	{
		// The current timeout is saved so that the finally block can restore it after the longer
		// scan timeout, even when the scan throws.
		int timeout = ews.Service.Timeout;
		try
		{
			Folder folder = null;
			ews.Service.Timeout = 100 * 1000;
			Log.Debug(ResourceTextLookup.LookupString(-1681595117));
			FolderShape folderShape = new FolderShape(PropertyPathSets.GetFolderProperties());
			// Public folders have no well-known folders to read, so that step is only logged for
			// them.
			if (GetSourceStandardFolder() != StandardFolder.PublicFoldersRoot)
			{
				// Skipped when only recoverable items are to be migrated.
				if (IsIncludeStandardFolders())
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681594629));
					// Each lookup runs separately through InvokeIgnoringServerError, which turns a
					// server error into an importer or exporter exception. Only the notes lookup
					// below tolerates a missing folder.
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.Inbox, folderShape);
						// Inbox keeps the FolderId object, while every other well-known folder
						// below stores only its Id string.
						SetInboxFolderId(folder.FolderId);
						SetInboxFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681597688), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.SentItems, folderShape);
						SetSentItemsFolderId(folder.FolderId.Id);
						SetSentItemsFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681597270), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.DeletedItems, folderShape);
						SetDeletedItemsFolderId(folder.FolderId.Id);
						SetDeletedItemsFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681597360), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.Drafts, folderShape);
						SetDraftsFolderId(folder.FolderId.Id);
						SetDraftsFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681596935), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.Outbox, folderShape);
						SetOutboxFolderId(folder.FolderId.Id);
						SetOutboxFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681597028), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.JunkEmail, folderShape);
						SetJunkEmailFolderId(folder.FolderId.Id);
						SetJunkEmailFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681597121), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.Calendar, folderShape);
						SetCalendarFolderId(folder.FolderId.Id);
						SetCalendarFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681596763), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.Contacts, folderShape);
						SetContactsFolderId(folder.FolderId.Id);
						SetContactsFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681596854), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.Tasks, folderShape);
						SetTasksFolderId(folder.FolderId.Id);
						SetTasksFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681596433), folder.FolderId.Id, folder.DisplayName);
					}, false, null);
					// When the server reports the notes folder missing, a default name is recorded
					// and the notes id stays unset.
					InvokeIgnoringServerError(delegate
					{
						folder = ews.GetFolder(StandardFolder.Notes, folderShape);
						SetNotesFolderId(folder.FolderId.Id);
						SetNotesFolderName(folder.DisplayName);
						Log.Debug(ResourceTextLookup.LookupString(-1681596527), folder.FolderId.Id, folder.DisplayName);
					}, true, delegate
					{
						Log.Debug(ResourceTextLookup.LookupString(-1681597618));
						SetNotesFolderName(ResourceTextLookup.LookupString(-1681597636));
					});
					// Reaching this point means every lookup except notes succeeded, since a
					// failed one throws, and notes always has a name. So these names are set.
					// Reserving them makes mail folders with the same name get the suffix instead
					// of clashing.
					_reservedFolderNames[GetContactsFolderName().ToLowerInvariant()] = new FolderId();
					_reservedFolderNames[GetCalendarFolderName().ToLowerInvariant()] = new FolderId();
					_reservedFolderNames[GetNotesFolderName().ToLowerInvariant()] = new FolderId();
					_reservedFolderNames[GetTasksFolderName().ToLowerInvariant()] = new FolderId();
					_reservedFolderNames[GetOutboxFolderName().ToLowerInvariant()] = new FolderId();
				}
				// This runs whether or not standard folders are included. The recoverable root's
				// id and name go into the archive fields, which IsRootFolder later matches.
				if (IsIncludeRecoverableItems())
				{
					folder = ews.GetFolder(StandardFolder.RecoverableItemsRoot, folderShape);
					SetArchiveFolderId(folder.FolderId.Id);
					SetArchiveFolderName(folder.DisplayName);
					Log.Debug(ResourceTextLookup.LookupString(-1681594662), folder.FolderId.Id, folder.DisplayName);
				}
			}
			else
			{
				Log.Debug(ResourceTextLookup.LookupString(-1681594805));
			}
			if (IsIncludeRecoverableItems())
			{
				// Passing true marks this folder as the recoverable root. If it is not matched as
				// the archive root, CacheFolder files it as RecoverableItems with an empty name.
				CacheFolder(ews.GetFolder(GetRecoverableItemsRootFolder()), isImport, true);
			}
			if (IsIncludeStandardFolders())
			{
				// The first page of first-level children holds at most 1000 entries. Later pages
				// start from the server's returned offset.
				IndexedPageView ipv2 = new IndexedPageView();
				ipv2.MaxEntriesReturned = 1000;
				PageView ipv = ipv2;
				FolderShape childShape = new FolderShape(ShapeType.AllProperties);
				// When exporting an archive, the archive root itself is added as a Root folder
				// with an empty name, so the items stored directly in it are included. If that
				// read fails, only a warning is logged.
				if (GetSourceStandardFolder() == StandardFolder.ArchiveMessageFolderRoot && !isImport)
				{
					try
					{
						Folder rootFolder = ews.GetFolder(GetSourceStandardFolder(), childShape);
						Log.Debug(ResourceTextLookup.LookupString(-1681594872), rootFolder.FolderId);
						_wellKnownFolders.Add(new ExchangeFolder
						{
							FolderId = rootFolder.FolderId,
							FolderType = BasicFolderType.Root,
							Name = string.Empty
						});
					}
					catch (Exception exception)
					{
						Log.Warn(exception, ResourceTextLookup.LookupString(-1681594401), runConfig);
					}
				}
				StandardFolderId parentFolderId;
				// Either branch gives a StandardFolderId for the source root in the user's
				// mailbox, except for the public root, which is left unbound.
				if (GetSourceStandardFolder() == StandardFolder.ArchiveMessageFolderRoot && isImport)
				{
					parentFolderId = GetStandardFolderId(GetSourceStandardFolder(), ews.UserEmail);
				}
				else
				{
					parentFolderId = GetStandardFolderId(GetSourceStandardFolder());
				}
				// The search is shallow. Deeper levels are reached through CacheFolder's own
				// recursion, not through server traversal.
				FindFolderResponse findFolderResponse = ews.FindFolder(parentFolderId, childShape, ipv, FolderQueryTraversal.Shallow);
				Log.Debug(ResourceTextLookup.LookupString(-1681594560), findFolderResponse.Folders.Count, GetSourceStandardFolder());
				for (int i = 0; i < findFolderResponse.Folders.Count; i++)
				{
					Folder childFolder = findFolderResponse.Folders[i];
					Log.Debug(ResourceTextLookup.LookupString(-1681594593), childFolder.FolderId.Id, childFolder.DisplayName);
					CacheFolder(childFolder, isImport, false);
				}
				// Pages are requested again from IndexedPagingOffset until the server says the
				// last folder is included. For example, 2500 children take three calls of at most
				// 1000 each.
				while (!findFolderResponse.IncludesLastItemInRange)
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681594201));
					IndexedPageView nextPage = new IndexedPageView(findFolderResponse.IndexedPagingOffset);
					nextPage.MaxEntriesReturned = 1000;
					ipv = nextPage;
					findFolderResponse = ews.FindFolder(parentFolderId, childShape, ipv, FolderQueryTraversal.Shallow);
					Log.Debug(ResourceTextLookup.LookupString(-1681594266), findFolderResponse.Folders.Count);
					for (int j = 0; j < findFolderResponse.Folders.Count; j++)
					{
						Folder childFolder2 = findFolderResponse.Folders[j];
						Log.Debug(ResourceTextLookup.LookupString(-1681594360), childFolder2.FolderId.Id, childFolder2.DisplayName);
						CacheFolder(childFolder2, isImport, false);
					}
				}
			}
			Log.Trace(ResourceTextLookup.LookupString(-1681593952), isImport ? ResourceTextLookup.LookupString(-1681642625) : ResourceTextLookup.LookupString(-1681642676));
			foreach (ExchangeFolder exchangeFolder in _wellKnownFolders)
			{
				Log.Trace(ResourceTextLookup.LookupString(-1681593983), exchangeFolder.Name, exchangeFolder.FolderType, exchangeFolder.FolderId);
			}
		}
		finally
		{
			ews.Service.Timeout = timeout;
		}

		// A local function that captures isImport, so that errors come out as importer exceptions
		// on import and exporter exceptions on export. A failure counts as a missing folder only
		// when it is allowed and the inner exception is a ServiceRequestException carrying the
		// looked-up response code. The optional fallback then runs and the error is swallowed.
		void InvokeIgnoringServerError(Action action, bool ignoreMissingFolder, Action onMissingFolder)
		{
			try
			{
				action();
			}
			catch (ExchangeServerException ex)
			{
				if (ignoreMissingFolder && ex.InnerException != null)
				{
					ServiceRequestException requestException = ex.InnerException as ServiceRequestException;
					if (requestException != null && ResourceTextLookup.LookupString(-1681643029).Equals(requestException.ResponseCode))
					{
						if (onMissingFolder != null)
						{
							onMissingFolder();
						}
						return;
					}
				}
				if (isImport)
				{
					throw new ExchangeWSImporterException(ex.Message);
				}
				throw new ExchangeWSExporterException(ex.Message);
			}
		}
	}

	/// <summary>
	/// False only for RecoverableItemsOnly. Every other setting includes the standard folders.
	/// </summary>
	private bool IsIncludeStandardFolders()
	{
		return config.ExchangeWsIncludeRecoverableMailItems != RecoverableItemsMigration.RecoverableItemsOnly;
	}

	/// <summary>
	/// True for IncludeRecoverableItems or RecoverableItemsOnly. It is also true, whatever that
	/// setting is, when deleted items are to be migrated to litigation hold.
	/// </summary>
	private bool IsIncludeRecoverableItems()
	{
		return config.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.IncludeRecoverableItems || config.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.RecoverableItemsOnly || config.MigrateDeletedItemsToLitigationHold;
	}

	/// <summary>
	/// The mailbox root maps to the primary recoverable-items root. Every other source root,
	/// including the archive and public roots, maps to the archive recoverable-items root.
	/// </summary>
	public StandardFolder GetRecoverableItemsRootFolder()
	{
		if (GetSourceStandardFolder() == StandardFolder.MessageFolderRoot)
		{
			return StandardFolder.RecoverableItemsRoot;
		}
		return StandardFolder.ArchiveRecoverableItemsRoot;
	}

	/// <summary>
	/// Registers a well-known folder under both its fixed key and its server display name,
	/// lower-cased, so that paths built from either form resolve. The first entry written for a key
	/// wins.
	/// </summary>
	private void CacheImportFolder(string folderPath, FolderId folderId, string displayName)
	{
		if (!GetFolderCache().ContainsKey(folderPath.ToLowerInvariant()))
		{
			GetFolderCache().Add(folderPath.ToLowerInvariant(), folderId);
		}
		if (!GetFolderCache().ContainsKey(displayName.ToLowerInvariant()))
		{
			GetFolderCache()[displayName.ToLowerInvariant()] = folderId;
		}
	}

	/// <summary>
	/// Adds the folder unless an entry with the same FolderId reference, Id, type and name is
	/// already present, so repeated scans of a well-known root add it only once.
	/// </summary>
	private void AddToFoldersToMigrate(FolderId folderId, BasicFolderType standardFolder, string folderName)
	{
		if (!_wellKnownFolders.Exists((ExchangeFolder v) => v.FolderId == folderId && v.FolderId.Id == folderId.Id && v.FolderType == standardFolder && v.Name == folderName))
		{
			_wellKnownFolders.Add(new ExchangeFolder
			{
				FolderId = folderId,
				FolderType = standardFolder,
				Name = folderName
			});
		}
	}

	/// <summary>
	/// Sorts a top-level folder by its FolderClass into mail, calendar, contacts, tasks, notes or
	/// other. It records the folder in the caches and in _wellKnownFolders, indexes its items on
	/// import, and then descends into its children where the rules below allow.
	/// </summary>
	private void CacheFolder(Folder folder, bool import, bool isRecoverableRoot)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681594046), new object[5]
		{
			folder.FolderClass,
			folder.IsHidden,
			folder.IsReadOnly,
			folder.DisplayName,
			folder.TotalCount
		});
		BasicFolderType basicFolderType = BasicFolderType.None;
		// A hidden or read-only folder is dropped together with its whole subtree.
		if (folder.IsHidden || folder.IsReadOnly)
		{
			return;
		}
		string folderName = (import ? folder.DisplayName.ToLower() : folder.DisplayName);
		// While this is true, first-level children of a well-known mail root are named by display
		// name alone on export. It becomes false for the exported recoverable root and for
		// ordinary top-level mail folders, so their children keep the parent path.
		bool useDisplayNameOnly = true;
		string folderClass = folder.FolderClass;
		// A folder without a class is treated as a mail folder of the looked-up default class.
		if (string.IsNullOrEmpty(folderClass))
		{
			folderClass = ResourceTextLookup.LookupString(-1681594089);
		}
		if (folderClass == ResourceTextLookup.LookupString(-1681593610) || folderClass == ResourceTextLookup.LookupString(-1681594089) || folderClass == ResourceTextLookup.LookupString(-1681593659) || folderClass == ResourceTextLookup.LookupString(-1681593641) || folderClass == ResourceTextLookup.LookupString(-1681649781) || folderClass == ResourceTextLookup.LookupString(-1681593667) || folderClass == ResourceTextLookup.LookupString(-1681593698) || folderClass == ResourceTextLookup.LookupString(-1681593752) || folderClass == ResourceTextLookup.LookupString(-1681593790))
		{
			if (!IsProcessMail())
			{
				return;
			}
			// A folder with an empty id skips classification and keeps type None. On import it is
			// still indexed and its children are walked, but on export it stops below.
			if (!string.IsNullOrEmpty(folder.FolderId.Id))
			{
				// Matching is tried in this order: inbox, sent, drafts, deleted, recoverable root,
				// junk, outbox. A folder that matches none of them becomes an ordinary Root
				// folder.
				if (IsRootFolder(folder, GetInboxFolderId()?.Id, GetInboxFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681593775), ResourceTextLookup.LookupString(-1681595815), folder.FolderId.Id);
					if (import)
					{
						CacheImportFolder(ResourceTextLookup.LookupString(-1681595815), folder.FolderId, GetInboxFolderName());
					}
					// The fixed key replaces the display name as the parent path, so every child
					// path on import starts with that key. CacheChildFolder relies on that prefix
					// to add display-name aliases.
					folderName = ResourceTextLookup.LookupString(-1681595815);
					basicFolderType = BasicFolderType.Inbox;
					AddToFoldersToMigrate(folder.FolderId, basicFolderType, string.Empty);
				}
				else if (IsRootFolder(folder, GetSentItemsFolderId(), GetSentItemsFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681593844), ResourceTextLookup.LookupString(-1681595794), folder.FolderId.Id);
					if (import)
					{
						CacheImportFolder(ResourceTextLookup.LookupString(-1681595794), folder.FolderId, GetSentItemsFolderName());
					}
					folderName = ResourceTextLookup.LookupString(-1681595794);
					basicFolderType = BasicFolderType.SentItems;
					AddToFoldersToMigrate(folder.FolderId, basicFolderType, string.Empty);
				}
				else if (IsRootFolder(folder, GetDraftsFolderId(), GetDraftsFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681593396), ResourceTextLookup.LookupString(-1681595900), folder.FolderId.Id);
					if (import)
					{
						CacheImportFolder(ResourceTextLookup.LookupString(-1681595900), folder.FolderId, GetDraftsFolderName());
					}
					folderName = ResourceTextLookup.LookupString(-1681595900);
					basicFolderType = BasicFolderType.Drafts;
					AddToFoldersToMigrate(folder.FolderId, basicFolderType, string.Empty);
				}
				else if (IsRootFolder(folder, GetDeletedItemsFolderId(), GetDeletedItemsFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681593464), ResourceTextLookup.LookupString(-1681595409), folder.FolderId.Id);
					if (import)
					{
						CacheImportFolder(ResourceTextLookup.LookupString(-1681595409), folder.FolderId, GetDeletedItemsFolderName());
					}
					folderName = ResourceTextLookup.LookupString(-1681595409);
					basicFolderType = BasicFolderType.DeletedItems;
					AddToFoldersToMigrate(folder.FolderId, basicFolderType, string.Empty);
				}
				else if (IsRootFolder(folder, GetArchiveFolderId(), GetArchiveFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681593531), ResourceTextLookup.LookupString(-1681595773), folder.FolderId.Id);
					if (import)
					{
						CacheImportFolder(ResourceTextLookup.LookupString(-1681595773), folder.FolderId, GetArchiveFolderName());
					}
					else
					{
						// On export the recoverable root's children keep the parent path in their
						// names instead of only their display names.
						useDisplayNameOnly = false;
					}
					folderName = ResourceTextLookup.LookupString(-1681595773);
					basicFolderType = BasicFolderType.RecoverableItems;
					AddToFoldersToMigrate(folder.FolderId, basicFolderType, string.Empty);
				}
				else
				{
					// Junk and outbox are never migrated. On import they are only cached under
					// their display name, so GetOrCreate* finds them instead of creating new
					// folders.
					if (IsRootFolder(folder, GetJunkEmailFolderId(), GetJunkEmailFolderName()))
					{
						if (import)
						{
							Log.Debug(ResourceTextLookup.LookupString(-1681593588), GetJunkEmailFolderName(), folder.FolderId.Id);
							GetFolderCache()[GetJunkEmailFolderName().ToLowerInvariant()] = folder.FolderId;
							return;
						}
						Log.Debug(ResourceTextLookup.LookupString(-1681593170));
						return;
					}
					if (IsRootFolder(folder, GetOutboxFolderId(), GetOutboxFolderName()))
					{
						if (import)
						{
							Log.Debug(ResourceTextLookup.LookupString(-1681593188), GetOutboxFolderName(), folder.FolderId.Id);
							GetFolderCache()[GetOutboxFolderName().ToLowerInvariant()] = folder.FolderId;
							return;
						}
						Log.Debug(ResourceTextLookup.LookupString(-1681593283));
						return;
					}
					Log.Debug(ResourceTextLookup.LookupString(-1681592852), folderName, folder.FolderId.Id);
					if (import)
					{
						string key = folderName.ToLowerInvariant();
						if (!GetFolderCache().ContainsKey(key))
						{
							GetFolderCache().Add(key, folder.FolderId);
						}
					}
					// The recoverable root reaching this branch is filed as RecoverableItems with
					// an empty name. Any other folder is filed as Root under its own name,
					// lower-cased on import.
					basicFolderType = (isRecoverableRoot ? BasicFolderType.RecoverableItems : BasicFolderType.Root);
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = basicFolderType,
						Name = (isRecoverableRoot ? string.Empty : folderName)
					});
					useDisplayNameOnly = false;
				}
			}
			if (import)
			{
				IndexMailGlobally(folder, folderName);
			}
			// The walk stops when there are no children, and on export when the folder was not
			// classified. For example, an export of an empty-id folder with 3 children stops here.
			if (folder.ChildFolderCount <= 0 || (!import && basicFolderType == BasicFolderType.None))
			{
				return;
			}
			Log.Debug(ResourceTextLookup.LookupString(-1681592906), folderName, folder.ChildFolderCount);
			CacheChildFolders(folder.FolderId, folderName, basicFolderType, import, useDisplayNameOnly);
		}
		else if (folderClass == ResourceTextLookup.LookupString(-1681629214))
		{
			// Skipped entirely unless calendars are processed.
			if (!runConfig.ProcessCalendar)
			{
				return;
			}
			bool indexFolder = false;
			if (!string.IsNullOrEmpty(folder.FolderId.Id))
			{
				// The main calendar is cached under the fixed key and under its display name, and
				// it becomes the calendar parent type. Any other calendar is added only if its
				// lower-cased name has not been seen, and it keeps type None.
				if (IsRootFolder(folder, GetCalendarFolderId(), GetCalendarFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681593014), ResourceTextLookup.LookupString(-1681595351), folder.FolderId.Id);
					GetCalendarFolderCache()[ResourceTextLookup.LookupString(-1681595351)] = folder.FolderId;
					GetCalendarFolderCache()[GetCalendarFolderName().ToLowerInvariant()] = folder.FolderId;
					folderName = ResourceTextLookup.LookupString(-1681595351);
					basicFolderType = BasicFolderType.Calendar;
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = BasicFolderType.Calendar,
						Name = ResourceTextLookup.LookupString(-1681593080)
					});
					indexFolder = true;
				}
				else if (!GetCalendarFolderCache().ContainsKey(folder.DisplayName.ToLower()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681593065), folder.DisplayName.ToLower(), folder.FolderId.Id);
					GetCalendarFolderCache()[folder.DisplayName.ToLower()] = folder.FolderId;
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = BasicFolderType.Calendar,
						Name = folder.DisplayName
					});
					indexFolder = true;
				}
			}
			if (indexFolder && import)
			{
				IndexCalGlobally(folder);
			}
			// Non-main calendars keep type None, so on export their subfolders are not walked. On
			// import they are.
			if (folder.ChildFolderCount <= 0 || (!import && basicFolderType == BasicFolderType.None))
			{
				return;
			}
			CacheChildFolders(folder.FolderId, folderName, basicFolderType, import, useDisplayNameOnly);
		}
		else if (folderClass == ResourceTextLookup.LookupString(-1681649815))
		{
			// Contact folders are skipped when contacts are not processed or when
			// IsSkippedForGoogleImport excludes them. Otherwise they follow the same main-or-named
			// pattern as calendars.
			if (IsSkippedForGoogleImport(folder) || !runConfig.ProcessContacts)
			{
				return;
			}
			bool indexFolder = false;
			if (!string.IsNullOrEmpty(folder.FolderId.Id))
			{
				if (IsRootFolder(folder, GetContactsFolderId(), GetContactsFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681592623), ResourceTextLookup.LookupString(-1681594944), folder.FolderId.Id);
					GetContactsFolderCache()[ResourceTextLookup.LookupString(-1681594944)] = folder.FolderId;
					GetContactsFolderCache()[GetContactsFolderName().ToLowerInvariant()] = folder.FolderId;
					folderName = ResourceTextLookup.LookupString(-1681594944);
					basicFolderType = BasicFolderType.Contacts;
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = BasicFolderType.Contacts,
						Name = ResourceTextLookup.LookupString(-1681592689)
					});
					indexFolder = true;
				}
				else if (!GetContactsFolderCache().ContainsKey(folder.DisplayName.ToLower()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681592674), folder.DisplayName.ToLower(), folder.FolderId.Id);
					GetContactsFolderCache()[folder.DisplayName.ToLower()] = folder.FolderId;
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = BasicFolderType.Contacts,
						Name = folder.DisplayName
					});
					indexFolder = true;
				}
			}
			if (indexFolder && import)
			{
				IndexContactsGlobally(folder);
			}
			if (folder.ChildFolderCount <= 0 || (!import && basicFolderType == BasicFolderType.None))
			{
				return;
			}
			CacheChildFolders(folder.FolderId, folderName, basicFolderType, import, useDisplayNameOnly);
		}
		else if (folderClass == ResourceTextLookup.LookupString(-1681649766))
		{
			// Task folders follow the calendar pattern: the main tasks folder under its fixed key,
			// any other under a name not already cached.
			if (!runConfig.ProcessTasks)
			{
				return;
			}
			bool indexFolder = false;
			if (!string.IsNullOrEmpty(folder.FolderId.Id))
			{
				if (IsRootFolder(folder, GetTasksFolderId(), GetTasksFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681592745), ResourceTextLookup.LookupString(-1681594988), folder.FolderId.Id);
					GetTasksFolderCache()[ResourceTextLookup.LookupString(-1681594988)] = folder.FolderId;
					GetTasksFolderCache()[GetTasksFolderName().ToLowerInvariant()] = folder.FolderId;
					folderName = ResourceTextLookup.LookupString(-1681594988);
					basicFolderType = BasicFolderType.Tasks;
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = BasicFolderType.Tasks,
						Name = ResourceTextLookup.LookupString(-1681592814)
					});
					indexFolder = true;
				}
				else if (!GetTasksFolderCache().ContainsKey(folder.DisplayName.ToLower()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681592802), folder.DisplayName.ToLower(), folder.FolderId.Id);
					GetTasksFolderCache()[folder.DisplayName.ToLower()] = folder.FolderId;
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = BasicFolderType.Tasks,
						Name = folder.DisplayName
					});
					indexFolder = true;
				}
			}
			if (indexFolder && import)
			{
				IndexTasksGlobally(folder);
			}
			if (folder.ChildFolderCount <= 0 || (!import && basicFolderType == BasicFolderType.None))
			{
				return;
			}
			CacheChildFolders(folder.FolderId, folderName, basicFolderType, import, useDisplayNameOnly);
		}
		else if (folderClass == ResourceTextLookup.LookupString(-1681649797))
		{
			// Notes folders follow the same pattern, with the main notes folder listed under the
			// looked-up default notes name.
			if (!runConfig.ProcessNotes)
			{
				return;
			}
			bool indexFolder = false;
			if (!string.IsNullOrEmpty(folder.FolderId.Id))
			{
				if (IsRootFolder(folder, GetNotesFolderId(), GetNotesFolderName()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681592364), ResourceTextLookup.LookupString(-1681595096), folder.FolderId.Id);
					GetNotesFolderCache()[ResourceTextLookup.LookupString(-1681595096)] = folder.FolderId;
					GetNotesFolderCache()[GetNotesFolderName().ToLowerInvariant()] = folder.FolderId;
					folderName = ResourceTextLookup.LookupString(-1681595096);
					basicFolderType = BasicFolderType.Notes;
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = BasicFolderType.Notes,
						Name = ResourceTextLookup.LookupString(-1681597636)
					});
					indexFolder = true;
				}
				else if (!GetNotesFolderCache().ContainsKey(folder.DisplayName.ToLower()))
				{
					Log.Debug(ResourceTextLookup.LookupString(-1681592426), folder.DisplayName.ToLower(), folder.FolderId.Id);
					GetNotesFolderCache()[folder.DisplayName.ToLower()] = folder.FolderId;
					_wellKnownFolders.Add(new ExchangeFolder
					{
						FolderId = folder.FolderId,
						FolderType = BasicFolderType.Notes,
						Name = folder.DisplayName
					});
					indexFolder = true;
				}
			}
			if (indexFolder && import)
			{
				IndexNotesGlobally(folder);
			}
			if (folder.ChildFolderCount <= 0 || (!import && basicFolderType == BasicFolderType.None))
			{
				return;
			}
			CacheChildFolders(folder.FolderId, folderName, basicFolderType, import, useDisplayNameOnly);
		}
		else
		{
			// Any folder of another class is not migrated. Its name is reserved so that mail
			// folders with that name get the suffix, and the first folder id seen for a name is
			// kept.
			if (!_reservedFolderNames.ContainsKey(folder.DisplayName.ToLowerInvariant()))
			{
				Log.Debug(ResourceTextLookup.LookupString(-1681592492), folder.DisplayName, folder.FolderClass);
				_reservedFolderNames.Add(folder.DisplayName.ToLowerInvariant(), folder.FolderId);
			}
			Log.Debug(ResourceTextLookup.LookupString(-1681592091), folder.DisplayName, folder.FolderClass);
		}
	}

	/// <summary>
	/// Mail is processed when mail migration is on, or when channels are exported as email or as
	/// threaded email.
	/// </summary>
	private bool IsProcessMail()
	{
		return runConfig.ProcessMail || (runConfig.ProcessChannels && (config.ExportChannelMessageType == ExportChatMessage.Email || config.ExportChannelMessageType == ExportChatMessage.ThreadedEmail));
	}

	/// <summary>
	/// Never true for public folders. Without a known id the folders are compared by display name.
	/// With an id, the ids must match, or, for an archive source only, the display names. For
	/// example, an archive Inbox whose id differs from the primary one still matches by name.
	/// </summary>
	private bool IsRootFolder(Folder folder, string rootFolderId, string rootFolderName)
	{
		if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot)
		{
			return false;
		}
		if (rootFolderId == null)
		{
			if (rootFolderName == null)
			{
				return false;
			}
			return rootFolderName.Equals(folder.DisplayName);
		}
		return rootFolderId.Equals(folder.FolderId.Id) || (GetSourceStandardFolder() == StandardFolder.ArchiveMessageFolderRoot && rootFolderName.Equals(folder.DisplayName));
	}

	/// <summary>
	/// Walks one level of children in pages of 1000, handing each child to CacheChildFolder, which
	/// recurses further for mail folders.
	/// </summary>
	private void CacheChildFolders(FolderId parentFolderId, string parentPath, BasicFolderType parentType, bool import, bool useDisplayNameOnly)
	{
		PageView ipv = new IndexedPageView();
		ipv.MaxEntriesReturned = 1000;
		FolderShape folderShape = new FolderShape(ShapeType.AllProperties);
		Log.Debug(ResourceTextLookup.LookupString(-1681592192));
		FindFolderResponse findFolderResponse = ews.FindFolder(parentFolderId, folderShape, ipv, FolderQueryTraversal.Shallow);
		Log.Debug(ResourceTextLookup.LookupString(-1681592163), findFolderResponse.Folders.Count);
		for (int i = 0; i < findFolderResponse.Folders.Count; i++)
		{
			Folder folder = findFolderResponse.Folders[i];
			CacheChildFolder(folder, parentPath, parentType, import, useDisplayNameOnly);
		}
		while (!findFolderResponse.IncludesLastItemInRange)
		{
			ipv = new IndexedPageView(findFolderResponse.IndexedPagingOffset);
			ipv.MaxEntriesReturned = 1000;
			Log.Debug(ResourceTextLookup.LookupString(-1681592286));
			findFolderResponse = ews.FindFolder(parentFolderId, folderShape, ipv, FolderQueryTraversal.Shallow);
			Log.Debug(ResourceTextLookup.LookupString(-1681592305), findFolderResponse.Folders.Count);
			for (int j = 0; j < findFolderResponse.Folders.Count; j++)
			{
				Folder folder2 = findFolderResponse.Folders[j];
				CacheChildFolder(folder2, parentPath, parentType, import, useDisplayNameOnly);
			}
		}
	}

	/// <summary>
	/// Classifies one subfolder under a parent of known type and path. Calendar, task, note and
	/// contact children are cached by display name and indexed on import. Mail children get a path,
	/// inherit a mapped type and are walked recursively.
	/// </summary>
	private void CacheChildFolder(Folder folder, string parentPath, BasicFolderType parentType, bool import, bool useDisplayNameOnly)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681591900), new object[6]
		{
			folder.FolderClass,
			folder.IsHidden,
			folder.IsReadOnly,
			folder.DisplayName,
			parentType,
			folder.TotalCount
		});
		// Under the recoverable-items root, one subfolder with a looked-up name is always skipped
		// and logged at info level.
		if (parentType == BasicFolderType.RecoverableItems && string.Equals(ResourceTextLookup.LookupString(-1681591989), folder.DisplayName))
		{
			Log.Info(ResourceTextLookup.LookupString(-1681591976), ResourceTextLookup.LookupString(-1681591989));
			return;
		}
		// The child starts with its parent's type, and only the mail branch maps it to something
		// else.
		BasicFolderType basicFolderType = parentType;
		if (folder.IsHidden || folder.IsReadOnly)
		{
			return;
		}
		string folderClass = folder.FolderClass;
		// An empty class is read as mail only under a mail-type parent, as decided by
		// IsMigratableFolderType.
		if (string.IsNullOrEmpty(folderClass) && IsMigratableFolderType(basicFolderType))
		{
			folderClass = ResourceTextLookup.LookupString(-1681594089);
		}
		// Unlike at the top level, calendar, task and note children are added without checking
		// names, and the indexer overwrites any cache entry with the same name.
		if (folderClass == ResourceTextLookup.LookupString(-1681629214))
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681593065), folder.DisplayName.ToLower(), folder.FolderId.Id);
			GetCalendarFolderCache()[folder.DisplayName.ToLower()] = folder.FolderId;
			_wellKnownFolders.Add(new ExchangeFolder
			{
				FolderId = folder.FolderId,
				FolderType = BasicFolderType.Calendar,
				Name = folder.DisplayName
			});
			if (import)
			{
				IndexCalGlobally(folder);
			}
		}
		else if (folderClass == ResourceTextLookup.LookupString(-1681649766))
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681592802), folder.DisplayName.ToLower(), folder.FolderId.Id);
			GetTasksFolderCache()[folder.DisplayName.ToLower()] = folder.FolderId;
			_wellKnownFolders.Add(new ExchangeFolder
			{
				FolderId = folder.FolderId,
				FolderType = BasicFolderType.Tasks,
				Name = folder.DisplayName
			});
			if (import)
			{
				IndexTasksGlobally(folder);
			}
		}
		else if (folderClass == ResourceTextLookup.LookupString(-1681649797))
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681591453), folder.DisplayName.ToLower(), folder.FolderId.Id);
			GetNotesFolderCache()[folder.DisplayName.ToLower()] = folder.FolderId;
			_wellKnownFolders.Add(new ExchangeFolder
			{
				FolderId = folder.FolderId,
				FolderType = BasicFolderType.Notes,
				Name = folder.DisplayName
			});
			if (import)
			{
				IndexNotesGlobally(folder);
			}
		}
		else if (folderClass == ResourceTextLookup.LookupString(-1681591558) || folderClass == ResourceTextLookup.LookupString(-1681591586) || folderClass == ResourceTextLookup.LookupString(-1681591678) || folderClass == ResourceTextLookup.LookupString(-1681591708) || folderClass == ResourceTextLookup.LookupString(-1681591731) || folderClass == ResourceTextLookup.LookupString(-1681591804) || folderClass == ResourceTextLookup.LookupString(-1681591305) || folderClass == ResourceTextLookup.LookupString(-1681591332) || folderClass == ResourceTextLookup.LookupString(-1681591370) || folderClass == ResourceTextLookup.LookupString(-1681649815))
		{
			if (IsSkippedForGoogleImport(folder))
			{
				return;
			}
			Log.Debug(ResourceTextLookup.LookupString(-1681592674), folder.DisplayName.ToLower(), folder.FolderId.Id);
			GetContactsFolderCache()[folder.DisplayName.ToLower()] = folder.FolderId;
			_wellKnownFolders.Add(new ExchangeFolder
			{
				FolderId = folder.FolderId,
				FolderType = BasicFolderType.Contacts,
				Name = folder.DisplayName
			});
			if (import)
			{
				IndexContactsGlobally(folder);
			}
		}
		else if (folderClass == ResourceTextLookup.LookupString(-1681594089) || folderClass == ResourceTextLookup.LookupString(-1681649781) || folderClass == ResourceTextLookup.LookupString(-1681593790) || folderClass == ResourceTextLookup.LookupString(-1681593610) || folderClass == ResourceTextLookup.LookupString(-1681593667) || folderClass == ResourceTextLookup.LookupString(-1681593698) || folderClass == ResourceTextLookup.LookupString(-1681593752) || folderClass == ResourceTextLookup.LookupString(-1681593659))
		{
			string folderPath = string.Empty;
			if (import)
			{
				Guid guid;
				// When the parent path and the child's display name are both GUIDs and equal
				// ignoring case, the child's path is the name alone, so the GUID is not doubled.
				// Any other child gets the parent path, the separator and its lower-cased name.
				bool parentIsGuid = Guid.TryParse(parentPath, out guid);
				bool nameIsGuid = Guid.TryParse(folder.DisplayName, out guid);
				if (parentIsGuid && nameIsGuid && parentPath.Equals(folder.DisplayName, StringComparison.InvariantCultureIgnoreCase))
				{
					folderPath = folder.DisplayName;
					Log.Debug(ResourceTextLookup.LookupString(-1681591463), parentPath, folder.DisplayName);
				}
				else
				{
					folderPath = parentPath + ResourceTextLookup.LookupString(-1681653717) + folder.DisplayName.ToLower();
				}
			}
			else if (useDisplayNameOnly)
			{
				// This applies only to the first level under a well-known root on export. The
				// recursion below passes false, so deeper levels always include the parent path.
				folderPath = folder.DisplayName;
			}
			else
			{
				folderPath = parentPath + ResourceTextLookup.LookupString(-1681653717) + folder.DisplayName;
			}
			Log.Debug(ResourceTextLookup.LookupString(-1681591100), folderPath, folder.FolderId.Id);
			string key = folderPath.ToLowerInvariant();
			// On import a new path is cached, and a path beginning with one of the four fixed
			// well-known keys also gets an alias. The alias replaces the first 36 characters of
			// the key with that folder's lower-cased display name, so paths written with the
			// server's names resolve too. The alias is added with Add, so it must not already be
			// in the cache.
			if (import && !GetFolderCache().ContainsKey(key))
			{
				GetFolderCache().Add(key, folder.FolderId);
				if (key.StartsWith(ResourceTextLookup.LookupString(-1681595815)))
				{
					key = GetInboxFolderName().ToLowerInvariant() + key.Substring(36);
					GetFolderCache().Add(key, folder.FolderId);
				}
				else if (key.StartsWith(ResourceTextLookup.LookupString(-1681595794)))
				{
					key = GetSentItemsFolderName().ToLowerInvariant() + key.Substring(36);
					GetFolderCache().Add(key, folder.FolderId);
				}
				else if (key.StartsWith(ResourceTextLookup.LookupString(-1681595900)))
				{
					key = GetDraftsFolderName().ToLowerInvariant() + key.Substring(36);
					GetFolderCache().Add(key, folder.FolderId);
				}
				else if (key.StartsWith(ResourceTextLookup.LookupString(-1681595409)))
				{
					key = GetDeletedItemsFolderName().ToLowerInvariant() + key.Substring(36);
					GetFolderCache().Add(key, folder.FolderId);
				}
			}
			// Children of Inbox or an Inbox subfolder become InboxFolder, children of Root or Mail
			// become Mail, and Sent and Deleted children keep their type. Any other parent type,
			// such as Drafts or RecoverableItems, is kept as inherited.
			switch (parentType)
			{
			case BasicFolderType.Inbox:
			case BasicFolderType.InboxFolder:
				basicFolderType = BasicFolderType.InboxFolder;
				break;
			case BasicFolderType.Root:
			case BasicFolderType.Mail:
				basicFolderType = BasicFolderType.Mail;
				break;
			case BasicFolderType.SentItems:
				basicFolderType = BasicFolderType.SentItems;
				break;
			case BasicFolderType.DeletedItems:
				basicFolderType = BasicFolderType.DeletedItems;
				break;
			case BasicFolderType.Calendar:
			case BasicFolderType.Contacts:
				break;
			}
			// Always added, with Name set to the computed path. SelectFoldersByNameAndType matches
			// requested names against this path.
			_wellKnownFolders.Add(new ExchangeFolder
			{
				FolderId = folder.FolderId,
				FolderType = basicFolderType,
				Name = folderPath
			});
			if (import)
			{
				IndexMailGlobally(folder, folderPath);
			}
			// Recursion passes false for useDisplayNameOnly, so grandchildren get full paths under
			// this child's path.
			if (folder.ChildFolderCount > 0)
			{
				Log.Debug(ResourceTextLookup.LookupString(-1681591152), folder.DisplayName.ToLower(), folder.ChildFolderCount);
				CacheChildFolders(folder.FolderId, folderPath, basicFolderType, import, false);
			}
		}
	}

	/// <summary>
	/// Returns the scanned folders whose type is in foldersType and whose Name is in folderNames.
	/// When the count of matches differs from the count of names, it removes the matched names from
	/// the caller's list and throws listing the rest. Asking for A and B when only A exists leaves
	/// the list holding B, and the message names B.
	/// </summary>
	public List<ExchangeFolder> SelectFoldersByNameAndType(List<string> folderNames, List<BasicFolderType> foldersType)
	{
		List<ExchangeFolder> retVal = _wellKnownFolders.Where((ExchangeFolder v) => foldersType.Contains(v.FolderType) && folderNames.Contains(v.Name)).ToList();
		if (folderNames.Count != retVal.Count)
		{
			folderNames.RemoveAll((string name) => retVal.Select((ExchangeFolder f) => f.Name).ToList().Contains(name));
			throw new ExchangeWSExporterException(string.Format(ResourceTextLookup.LookupString(-1681591263), StringUtil.GetListString(folderNames)));
		}
		return retVal;
	}

	/// <summary>
	/// Applies only when PlatformHelper.IsGoogleImport reports the import platform. A folder is
	/// then skipped when its class is one of several contact-related classes or its display name is
	/// one of two looked-up names.
	/// </summary>
	private bool IsSkippedForGoogleImport(Folder folder)
	{
		if (PlatformHelper.IsGoogleImport(config.MigrationPlatformImport))
		{
			string folderClass = folder.FolderClass;
			string displayName = folder.DisplayName;
			if (folderClass == ResourceTextLookup.LookupString(-1681591332) || folderClass == ResourceTextLookup.LookupString(-1681591678) || folderClass == ResourceTextLookup.LookupString(-1681591708) || folderClass == ResourceTextLookup.LookupString(-1681591804) || folderClass == ResourceTextLookup.LookupString(-1681591305) || folderClass == ResourceTextLookup.LookupString(-1681591558) || folderClass == ResourceTextLookup.LookupString(-1681591586) || displayName == ResourceTextLookup.LookupString(-1681591269) || displayName == ResourceTextLookup.LookupString(-1681590798))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs only when mail is processed. Empty folders are skipped by TotalCount, but public
	/// folders are always queried. Items are indexed by message class, internet message id, and the
	/// two override properties above.
	/// </summary>
	private void IndexMailGlobally(Folder folder, string destinationPath)
	{
		if (IsProcessMail())
		{
			if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
			{
				Log.Debug(ResourceTextLookup.LookupString(-1681590841));
				IndexMessages<Message>(folder, new ExtendedPropertyPath[4] { MapiPropertyTag.PR_MESSAGE_CLASS, MapiPropertyTag.PR_INTERNET_MESSAGE_ID, messageSubjectProperty, messageThreadProperty }, ResourceTextLookup.LookupString(-1681604023), GetMailItemTable(), destinationPath, false);
			}
		}
	}

	/// <summary>
	/// Runs when contacts are processed. It indexes contacts and then distribution lists in the
	/// same folder. With isNestPath true, each matching item is fetched again in full and stored as
	/// the value, which costs one extra server call per item.
	/// </summary>
	private void IndexContactsGlobally(Folder folder)
	{
		if (runConfig.ProcessContacts && (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0))
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681590860));
			IndexMessages<Contact>(folder, new ExtendedPropertyPath[2]
			{
				MapiPropertyTag.PR_MESSAGE_CLASS,
				contactClassProperty
			}, ResourceTextLookup.LookupString(-1681625767), GetContactTable(), string.Empty, true);
			IndexMessages<DistributionList>(folder, new ExtendedPropertyPath[2]
			{
				MapiPropertyTag.PR_MESSAGE_CLASS,
				distributionListClassProperty
			}, ResourceTextLookup.LookupString(-1681625829), GetDistributionListTable(), string.Empty, true);
		}
	}

	/// <summary>
	/// Skipped unless calendars are processed. Empty folders are skipped unless the source is the
	/// public root. Appointments are keyed by the appointment-class property value.
	/// </summary>
	private void IndexCalGlobally(Folder folder)
	{
		if (!runConfig.ProcessCalendar)
		{
			return;
		}
		if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681590926));
			IndexMessages<Appointment>(folder, new ExtendedPropertyPath[2]
			{
				MapiPropertyTag.PR_MESSAGE_CLASS,
				appointmentClassProperty
			}, ResourceTextLookup.LookupString(-1681631568), GetAppointmentTable(), string.Empty, false);
			Log.Debug(ResourceTextLookup.LookupString(-1681591001), GetAppointmentTable().Keys.Count);
		}
	}

	/// <summary>
	/// Indexes task items into the task table under the task-class property, with the same
	/// processing and empty-folder rules as the calendar indexer.
	/// </summary>
	private void IndexTasksGlobally(Folder folder)
	{
		if (!runConfig.ProcessTasks)
		{
			return;
		}
		if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681591010));
			IndexMessages<Appointment>(folder, new ExtendedPropertyPath[2]
			{
				MapiPropertyTag.PR_MESSAGE_CLASS,
				taskClassProperty
			}, ResourceTextLookup.LookupString(-1681590584), GetTaskTable(), string.Empty, false);
			Log.Debug(ResourceTextLookup.LookupString(-1681590569), GetTaskTable().Keys.Count);
		}
	}

	/// <summary>
	/// Indexes note items into the note table under the note-class property, with the same
	/// processing and empty-folder rules.
	/// </summary>
	private void IndexNotesGlobally(Folder folder)
	{
		if (!runConfig.ProcessNotes)
		{
			return;
		}
		if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681590656));
			IndexMessages<Appointment>(folder, new ExtendedPropertyPath[2]
			{
				MapiPropertyTag.PR_MESSAGE_CLASS,
				noteClassProperty
			}, ResourceTextLookup.LookupString(-1681637602), GetNoteTable(), string.Empty, false);
			Log.Debug(ResourceTextLookup.LookupString(-1681590666), GetNoteTable().Keys.Count);
		}
	}

	/// <summary>
	/// Requests only the given extended properties, and filters with Exists on the second path, so
	/// the server returns only items that carry the key property. Results arrive in pages of 1000
	/// and are repeated from the returned offset until the last item is included. Each item goes to
	/// CacheIndexedItem.
	/// </summary>
	private void IndexMessages<T>(Folder f, ExtendedPropertyPath[] ppm_class, string PR_MESSAGE_CLASS, Hashtable index, string destinationPath, bool isNestPath)
	{
		Log.Debug(ResourceTextLookup.LookupString(-1681590747), typeof(T), PR_MESSAGE_CLASS);
		IndexedPageView ipv2 = new IndexedPageView();
		ipv2.MaxEntriesReturned = 1000;
		PageView ipv = ipv2;
		Log.Debug(ResourceTextLookup.LookupString(-1681590295));
		FindItemResponse findItemResponse = ews.FindItem(f.FolderId, new List<PropertyPath>(ppm_class), new Exists(ppm_class[1]), ipv);
		Log.Debug(ResourceTextLookup.LookupString(-1681590334), findItemResponse.Items.Count);
		for (int i = 0; i < findItemResponse.Items.Count; i++)
		{
			Item item = findItemResponse.Items[i];
			CacheIndexedItem<T>(ppm_class, PR_MESSAGE_CLASS, index, isNestPath, destinationPath, item);
		}
		while (!findItemResponse.IncludesLastItemInRange)
		{
			ipv = new IndexedPageView(findItemResponse.IndexedPagingOffset);
			ipv.MaxEntriesReturned = 1000;
			Log.Debug(ResourceTextLookup.LookupString(-1681590384));
			findItemResponse = ews.FindItem(f.FolderId, new List<PropertyPath>(ppm_class), new Exists(ppm_class[1]), ipv);
			Log.Debug(ResourceTextLookup.LookupString(-1681590407), findItemResponse.Items.Count);
			for (int j = 0; j < findItemResponse.Items.Count; j++)
			{
				Item item = findItemResponse.Items[j];
				CacheIndexedItem<T>(ppm_class, PR_MESSAGE_CLASS, index, isNestPath, destinationPath, item);
			}
		}
	}

	/// <summary>
	/// Adds one item to the index when its message class equals the expected class or starts with
	/// that class plus a looked-up suffix, and its key property has a value. An item with fewer
	/// than two extended properties is ignored. Later items with the same key overwrite earlier
	/// ones.
	/// </summary>
	private void CacheIndexedItem<T>(ExtendedPropertyPath[] ppm_class, string PR_MESSAGE_CLASS, Hashtable index, bool isNestPath, string destinationPath, Item item)
	{
		if (item == null || item.ExtendedProperties == null || item.ExtendedProperties.Count < 2)
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681590091));
			return;
		}
		ExtendedProperty messageClassProperty = item.ExtendedProperties[ppm_class[0]];
		ExtendedProperty extendedProperty = item.ExtendedProperties[ppm_class[1]];
		ExtendedProperty extendedProperty2 = null;
		ExtendedProperty extendedProperty3 = null;
		if (ppm_class.Length > 2)
		{
			extendedProperty2 = item.ExtendedProperties[ppm_class[2]];
		}
		if (ppm_class.Length > 3)
		{
			extendedProperty3 = item.ExtendedProperties[ppm_class[3]];
		}
		if (messageClassProperty != null && messageClassProperty.Value != null && (messageClassProperty.Value.Equals(PR_MESSAGE_CLASS) || messageClassProperty.Value.StartsWith(PR_MESSAGE_CLASS + ResourceTextLookup.LookupString(-1681636690))) && extendedProperty != null && extendedProperty.Value != null)
		{
			// The contact and distribution-list indexes store the fetched object under the key
			// property value. Any other type combined with isNestPath adds nothing.
			if (isNestPath)
			{
				if (typeof(T) == typeof(Contact))
				{
					index[extendedProperty.Value] = ews.GetContact(item.ItemId);
				}
				else if (typeof(T) == typeof(DistributionList))
				{
					index[extendedProperty.Value] = ews.GetDistributionList(item.ItemId);
				}
			}
			else
			{
				// Key precedence is the third property, then the fourth, then the key property
				// itself. A mail item with both override values is keyed by the third. With
				// neither, in public folders the destination path is appended, so the same message
				// id in two public folders gives two distinct keys.
				string indexKey = extendedProperty.Value;
				if (extendedProperty2?.Value != null)
				{
					indexKey = extendedProperty2.Value;
				}
				else if (extendedProperty3?.Value != null)
				{
					indexKey = extendedProperty3.Value;
				}
				else if (GetSourceStandardFolder() == StandardFolder.PublicFoldersRoot)
				{
					indexKey += destinationPath;
				}
				index[indexKey] = item.ItemId.Id;
			}
		}
		else
		{
			Log.Debug(ResourceTextLookup.LookupString(-1681590505));
		}
	}
}
