/*
 * Maps an Exchange mailbox, archive, recoverable-items dumpster or public folder tree into caches
 * that later migration steps use to find or create target folders and to check whether an item
 * already exists. One of the two Start methods sets the root to walk and the shared static logger.
 * DiscoverFolders then reads the well-known folders and pages through the root's children, handing
 * each to ProcessRootFolder, which classifies it by folder class and recurses through
 * ProcessSubFolders and ProcessSubFolder. The walk fills a flat list of FolderInfo records and
 * lower-cased path and name dictionaries of FolderIds, and, when content is collected, hashtables
 * of item keys. The GetOrCreate methods read those caches first, create missing folders through
 * ExchangeService, and add what they create back into the same caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using Configuration = mireza.Migration.Core.Configuration;
using Logger = NLog.Logger;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

/// <summary>
/// An instance holds per-user discovery state: standard folder ids and names, folder dictionaries,
/// the record list and item hashtables. Discovery fills all of it, and the GetOrCreate, Contains
/// and Select methods read it, so they must run after StartDiscovery or StartIncrementalDiscovery
/// on the same instance. ResetCaches empties the collections but leaves the standard folder ids and
/// names in place.
/// </summary>
internal sealed class FolderMapper
{
    /// <summary>
    /// Static, so every instance shares it, and only the two Start methods assign it. Every other
    /// method logs through it, so it is null until one of them has run on some instance. Its name
    /// is set by whichever Start method ran last.
    /// </summary>
    private static Logger logger;
  
    /// <summary>
    /// Makes every server call: reading standard folders, paging folders and items, loading
    /// contacts and creating folders.
    /// </summary>
    private readonly ExchangeService exchangeService;
  
    /// <summary>
    /// Supplies the per-user switches (ProcessMail, ProcessCalendar, ProcessContacts, ProcessTasks,
    /// ProcessNotes, ProcessChannels) that decide which folder classes are walked and which items
    /// are collected.
    /// </summary>
    private readonly UserConfiguration userConfiguration;
  
    /// <summary>
    /// Nothing is read from the server here. The constructor only stores the three collaborators;
    /// the configuration field it assigns is declared further down.
    /// </summary>
    public FolderMapper(Configuration configuration, ExchangeService exchangeService, UserConfiguration userConfiguration)
    {
        this.configuration = configuration;
        this.exchangeService = exchangeService;
        this.userConfiguration = userConfiguration;
    }

    /// <summary>
    /// Extended property paths used as item keys. Each Collect method passes one of them as the
    /// second entry of its property list, and CollectItems uses that entry both as the server-side
    /// Exists filter and as the hashtable key.
    /// </summary>
    public static PropertyName AppointmentClassProperty = new PropertyName("http://schemas.microsoft.com/mapi/proptag/0x1000001F");
  
    public static PropertyName ContactClassProperty = new PropertyName("http://schemas.microsoft.com/mapi/proptag/0x8008001F");
  
    public static PropertyName DistributionListClassProperty = new PropertyName("http://schemas.microsoft.com/mapi/proptag/0x8052001F");
  
    public static PropertyName TaskClassProperty = new PropertyName("http://schemas.microsoft.com/mapi/proptag/0x8018001F");
  
    public static PropertyName NoteClassProperty = new PropertyName("http://schemas.microsoft.com/mapi/proptag/0x8050001F");
  
    /// <summary>
    /// Third entry of the mail property list. When an item carries a value for it, CollectItem uses
    /// that value as the key instead of the second property and adds no path suffix.
    /// </summary>
    public static PropertyName InternetMessageIdProperty = new PropertyName("http://schemas.microsoft.com/mapi/proptag/0x8018001F");
  
    public static PropertyId StoredPropertyId = new PropertyId(33046, StandardPropertySet.Task, MapiPropertyType.Binary);
  
    /// <summary>
    /// Flat list of every folder record found by discovery, in walk order. Records of standard
    /// roots carry an empty name or a fixed label, and records of mail subfolders carry their path.
    /// GetFolderRecordsOfType and SelectFolderRecords filter it.
    /// </summary>
    private readonly List<FolderInfo> folders = new List<FolderInfo>();
  
    /// <summary>
    /// Lower-cased display names of root folders whose class is not handled, each mapped to its
    /// FolderId, plus the contacts and calendar display names mapped to an empty FolderId. Both
    /// GetOrCreate mail methods append "_FOLDER" to a path whose lower-cased form is a key here.
    /// </summary>
    private readonly Dictionary<string, FolderId> unsupportedFolders = new Dictionary<string, FolderId>();
  
    /// <summary>
    /// Root that discovery walks; it also decides the path prefixes and how standard folder ids are
    /// addressed. It stays MailboxRoot until a Start method or SetCurrentFolder changes it.
    /// PublicFoldersRoot turns off standard-folder detection, because IsStandardFolder returns
    /// false, and addresses folders without a mailbox.
    /// </summary>
    private StandardFolder currentFolder = StandardFolder.MailboxRoot;
    
    public StandardFolder GetCurrentFolder()
    {
        return currentFolder;
    }
  
    public void SetCurrentFolder(StandardFolder folder)
    {
        currentFolder = folder;
    }
  
    /// <summary>
    /// Id and display name of each well-known folder, read by DiscoverFolders outside public-folder
    /// mode. Only the inbox keeps the whole FolderId; the others keep just the id string that
    /// IsStandardFolder compares with each walked folder's id. They remain unset in public-folder
    /// mode and when only the secondary dumpster is migrated, and then IsStandardFolder falls back
    /// to display names or returns false.
    /// </summary>
    private FolderId inboxId;
  
    public FolderId GetInboxId()
    {
        return inboxId;
    }
  
    public void SetInboxId(FolderId id)
    {
        inboxId = id;
    }
  
    private string inboxName;
  
    public string GetInboxName()
    {
        return inboxName;
    }
  
    public void SetInboxName(string name)
    {
        inboxName = name;
    }
  
    private string sentItemsId;
  
    public string GetSentItemsId()
    {
        return sentItemsId;
    }
  
    public void SetSentItemsId(string id)
    {
        sentItemsId = id;
    }
  
    private string sentItemsName;
  
    public string GetSentItemsName()
    {
        return sentItemsName;
    }
  
    public void SetSentItemsName(string name)
    {
        sentItemsName = name;
    }
  
    private string deletedItemsId;
  
    public string GetDeletedItemsId()
    {
        return deletedItemsId;
    }
  
    public void SetDeletedItemsId(string id)
    {
        deletedItemsId = id;
    }
  
    private string deletedItemsName;
  
    public string GetDeletedItemsName()
    {
        return deletedItemsName;
    }
  
    public void SetDeletedItemsName(string name)
    {
        deletedItemsName = name;
    }
  
    private string draftsId;
  
    public string GetDraftsId()
    {
        return draftsId;
    }
  
    public void SetDraftsId(string id)
    {
        draftsId = id;
    }
  
    private string draftsName;
   
    public string GetDraftsName()
    {
        return draftsName;
    }
  
    public void SetDraftsName(string name)
    {
        draftsName = name;
    }
  
    private string outboxId;
   
    public string GetOutboxId()
    {
        return outboxId;
    }
  
    public void SetOutboxId(string id)
    {
        outboxId = id;
    }
  
    private string outboxName;
  
    public string GetOutboxName()
    {
        return outboxName;
    }
  
    public void SetOutboxName(string name)
    {
        outboxName = name;
    }
  
    private string junkId;
    
    public string GetJunkId()
    {
        return junkId;
    }
  
    public void SetJunkId(string id)
    {
        junkId = id;
    }
  
    private string junkName;
   
    public string GetJunkName()
    {
        return junkName;
    }
  
    public void SetJunkName(string name)
    {
        junkName = name;
    }
  
    private string calendarId;
  
    public string GetCalendarId()
    {
        return calendarId;
    }
  
    public void SetCalendarId(string id)
    {
        calendarId = id;
    }
  
    private string calendarName;
   
    public string GetCalendarName()
    {
        return calendarName;
    }
  
    public void SetCalendarName(string name)
    {
        calendarName = name;
    }
  
    private string contactsId;
   
    public string GetContactsId()
    {
        return contactsId;
    }
  
    public void SetContactsId(string id)
    {
        contactsId = id;
    }
  
    private string contactsName;
  
    public string GetContactsName()
    {
        return contactsName;
    }
  
    public void SetContactsName(string name)
    {
        contactsName = name;
    }
  
    private string tasksId;
    
    public string GetTasksId()
    {
        return tasksId;
    }
  
    public void SetTasksId(string id)
    {
        tasksId = id;
    }
  
    private string tasksName;
  
    public string GetTasksName()
    {
        return tasksName;
    }
  
    public void SetTasksName(string name)
    {
        tasksName = name;
    }
  
    private string notesId;
  
    public string GetNotesId()
    {
        return notesId;
    }
  
    public void SetNotesId(string id)
    {
        notesId = id;
    }
  
    private string notesName;
   
    public string GetNotesName()
    {
        return notesName;
    }
  
    public void SetNotesName(string name)
    {
        notesName = name;
    }
  
    /// <summary>
    /// Read only when recoverable items are included; it lets ProcessRootFolder recognise the
    /// dumpster root that DiscoverFolders hands in.
    /// </summary>
    private string recoverableItemsId;
  
    public string GetRecoverableItemsId()
    {
        return recoverableItemsId;
    }
  
    public void SetRecoverableItemsId(string id)
    {
        recoverableItemsId = id;
    }
  
    private string recoverableItemsName;
  
    public string GetRecoverableItemsName()
    {
        return recoverableItemsName;
    }
  
    public void SetRecoverableItemsName(string name)
    {
        recoverableItemsName = name;
    }
  
    /// <summary>
    /// Assigned in the constructor. It supplies the public-folder nesting options,
    /// MigrateAllCalendars, the recoverable-items mode and the channel export type.
    /// </summary>
    private Configuration configuration;
  
    /// <summary>
    /// Path cache for mail folders. Keys are lower-cased backslash-joined paths such as
    /// "mailfolderroot\projects", and values are server FolderIds. Discovery with content fills it,
    /// and both GetOrCreate mail methods read it first and add each folder they create. Replacing
    /// it through the setter changes which dictionary ResetCaches clears.
    /// </summary>
    private Dictionary<string, FolderId> folderPaths = new Dictionary<string, FolderId>();
  
    public Dictionary<string, FolderId> GetFolderPaths()
    {
        return folderPaths;
    }
  
    public void SetFolderPaths(Dictionary<string, FolderId> paths)
    {
        folderPaths = paths;
    }
  
    /// <summary>
    /// Calendar folders keyed by lower-cased display name, plus the fixed key "mainCalendar" for
    /// the default calendar. That key has an upper-case letter, so it cannot clash with a
    /// lower-cased display name. The contact, task and note dictionaries follow the same pattern
    /// with "ContactFolderRoot", "mainTasks" and "mainNotes".
    /// </summary>
    private Dictionary<string, FolderId> calendarFolders = new Dictionary<string, FolderId>();
  
    public Dictionary<string, FolderId> GetCalendarFolders()
    {
        return calendarFolders;
    }
  
    public void SetCalendarFolders(Dictionary<string, FolderId> folderIds)
    {
        calendarFolders = folderIds;
    }
  
    private Dictionary<string, FolderId> contactFolders = new Dictionary<string, FolderId>();
   
    public Dictionary<string, FolderId> GetContactFolders()
    {
        return contactFolders;
    }
  
    public void SetContactFolders(Dictionary<string, FolderId> folderIds)
    {
        contactFolders = folderIds;
    }
  
    private Dictionary<string, FolderId> taskFolders = new Dictionary<string, FolderId>();
  
    public Dictionary<string, FolderId> GetTaskFolders()
    {
        return taskFolders;
    }
  
    public void SetTaskFolders(Dictionary<string, FolderId> folderIds)
    {
        taskFolders = folderIds;
    }
  
    private Dictionary<string, FolderId> noteFolders = new Dictionary<string, FolderId>();
  
    public Dictionary<string, FolderId> GetNoteFolders()
    {
        return noteFolders;
    }
  
    public void SetNoteFolders(Dictionary<string, FolderId> folderIds)
    {
        noteFolders = folderIds;
    }
  
    /// <summary>
    /// Maps an item key to an item id string and is filled by CollectMailMessages; the calendar,
    /// task and note hashtables have the same shape. The contact and distribution-list hashtables
    /// hold loaded item objects instead, because CollectContacts passes loadItems true.
    /// </summary>
    private Hashtable mailMessages = new Hashtable();
    
    public Hashtable GetMailMessages()
    {
        return mailMessages;
    }
  
    public void SetMailMessages(Hashtable items)
    {
        mailMessages = items;
    }
  
    private Hashtable calendarItems = new Hashtable();
   
    public Hashtable GetCalendarItems()
    {
        return calendarItems;
    }
  
    public void SetCalendarItems(Hashtable items)
    {
        calendarItems = items;
    }
  
    private Hashtable taskItems = new Hashtable();
  
    public Hashtable GetTaskItems()
    {
        return taskItems;
    }
  
    public void SetTaskItems(Hashtable items)
    {
        taskItems = items;
    }
  
    private Hashtable noteItems = new Hashtable();
   
    public Hashtable GetNoteItems()
    {
        return noteItems;
    }
  
    public void SetNoteItems(Hashtable items)
    {
        noteItems = items;
    }
  
    private Hashtable distributionListItems = new Hashtable();
  
    public Hashtable GetDistributionListItems()
    {
        return distributionListItems;
    }
  
    public void SetDistributionListItems(Hashtable items)
    {
        distributionListItems = items;
    }
   
    private Hashtable contactItems = new Hashtable();
   
    public Hashtable GetContactItems()
    {
        return contactItems;
    }
  
    public void SetContactItems(Hashtable items)
    {
        contactItems = items;
    }
  
    /// <summary>
    /// Each Contains method looks up StringUtil.GetTagOrMd5(key), not key itself. Callers therefore
    /// pass the raw key, and the conversion happens here.
    /// </summary>
    public bool ContainsMailMessage(string key)
    {
        return GetMailMessages().ContainsKey(StringUtil.GetTagOrMd5(key));
    }
  
    public bool ContainsCalendarItem(string key)
    {
        return GetCalendarItems().ContainsKey(StringUtil.GetTagOrMd5(key));
    }
  
    public bool ContainsTaskItem(string key)
    {
        return GetTaskItems().ContainsKey(StringUtil.GetTagOrMd5(key));
    }
  
    public bool ContainsNoteItem(string key)
    {
        return GetNoteItems().ContainsKey(StringUtil.GetTagOrMd5(key));
    }
  
    public bool ContainsContactItem(string key)
    {
        return GetContactItems().ContainsKey(StringUtil.GetTagOrMd5(key));
    }
   
    public bool ContainsDistributionListItem(string key)
    {
        return GetDistributionListItems().ContainsKey(StringUtil.GetTagOrMd5(key));
    }
  
    /// <summary>
    /// Clears every folder and item collection through the getters, so dictionaries installed with
    /// the setters are the ones emptied. The standard folder ids and names are kept; the
    /// DiscoverFolders call that follows in CreateFolderOrRediscover reads them again outside
    /// public-folder mode.
    /// </summary>
    private void ResetCaches()
    {
        GetMailMessages().Clear();
        GetCalendarItems().Clear();
        GetNoteItems().Clear();
        GetTaskItems().Clear();
        GetContactItems().Clear();
        GetDistributionListItems().Clear();
        folders.Clear();
        GetFolderPaths().Clear();
        unsupportedFolders.Clear();
        GetCalendarFolders().Clear();
        GetContactFolders().Clear();
        GetTaskFolders().Clear();
        GetNoteFolders().Clear();
    }
  
    /// <summary>
    /// True for eight mail-like record types; Root is not one of them. ProcessSubFolder uses it to
    /// read a child with no folder class as "IPF.Imap" only when the parent has one of these types.
    /// </summary>
    public static bool IsMailFolderType(BasicFolderType folderType)
    {
        return folderType == BasicFolderType.Custom || folderType == BasicFolderType.CustomTodo || folderType == BasicFolderType.Mail || folderType == BasicFolderType.MailTodo || folderType == BasicFolderType.Todo || folderType == BasicFolderType.CustomRoot || folderType == BasicFolderType.NestedPublicRoot || folderType == BasicFolderType.Recoverable;
    }
  
    /// <summary>
    /// Groups mail records by type in the listed order, starting with Recoverable; within a group,
    /// records keep discovery order. The list includes Root as well as the eight types
    /// IsMailFolderType accepts.
    /// </summary>
    public List<FolderInfo> GetMailFolderRecords()
    {
        List<FolderInfo> records = new List<FolderInfo>();
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Recoverable));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Mail));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.MailTodo));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Custom));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.CustomTodo));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.NestedPublicRoot));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.CustomRoot));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Root));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Todo));
        return records;
    }
  
    /// <summary>
    /// Sub-calendar records cover non-default root calendars and calendars found below any folder.
    /// They are added only when MigrateAllCalendars is set; otherwise only the default calendar's
    /// record, if discovered, is returned.
    /// </summary>
    public List<FolderInfo> GetCalendarFolderRecords()
    {
        List<FolderInfo> records = new List<FolderInfo>();
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Calendar));
        if (configuration.MigrateAllCalendars)
        {
            records.AddRange(GetFolderRecordsOfType(BasicFolderType.CalendarSub));
        }

        return records;
    }
  
    public List<FolderInfo> GetContactFolderRecords()
    {
        List<FolderInfo> records = new List<FolderInfo>();
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Contacts));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.ContactsSub));
        return records;
    }
  
    /// <summary>
    /// Task records use the Journal types, because discovery maps the "IPF.Journal" class to tasks.
    /// </summary>
    public List<FolderInfo> GetTaskFolderRecords()
    {
        List<FolderInfo> records = new List<FolderInfo>();
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Journal));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.JournalSub));
        return records;
    }
  
    /// <summary>
    /// Note records come from folders of class "IPF.Note.OutlookHomepage".
    /// </summary>
    public List<FolderInfo> GetNoteFolderRecords()
    {
        List<FolderInfo> records = new List<FolderInfo>();
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.Notes));
        records.AddRange(GetFolderRecordsOfType(BasicFolderType.NotesSub));
        return records;
    }
  
    /// <summary>
    /// Linear scan, so each call walks the whole list; an empty list comes back when nothing
    /// matches.
    /// </summary>
    private List<FolderInfo> GetFolderRecordsOfType(BasicFolderType folderType)
    {
        List<FolderInfo> records = new List<FolderInfo>();
        foreach (FolderInfo info in folders)
        {
            if (info.GetFolderType() == folderType)
            {
                records.Add(info);
            }
        }

        return records;
    }
  
    /// <summary>
    /// Full walk with content. Record names are lower-cased, path and alias keys are cached, and
    /// the items of every recorded folder are keyed into the hashtables. Earlier results are not
    /// cleared here; only the rediscovery in CreateFolderOrRediscover calls ResetCaches first, so a
    /// second call appends further records.
    /// </summary>
    public void StartDiscovery(StandardFolder folder)
    {
        SetCurrentFolder(folder);
        logger = LogManager.GetLogger("CollectFolders");
        logger.Debug($"Creating folders of StandardFolder:{folder} with RetrieveFullstructure=True");
        DiscoverFolders(true, true);
    }
  
    /// <summary>
    /// Structure-only walk. Records keep their display-name case, and no path keys or item
    /// hashtables are filled. Recursion below a root stops where the root's type stays Undefined.
    /// </summary>
    public void StartIncrementalDiscovery(StandardFolder folder)
    {
        SetCurrentFolder(folder);
        logger = LogManager.GetLogger("CollectKeyFolders");
        logger.Debug($"Creating folders of StandardFolder:{folder} with RetrieveFullstructure=False");
        DiscoverFolders(false, false);
    }
  
    /// <summary>
    /// Resolves a backslash-separated mail folder path to a FolderId, creating each missing level
    /// from the top down. It checks the cache first and then recurses on the parent path. With an
    /// empty cache, "A\B\C" calls itself for "A\B" and then "A", creates A under the public folders
    /// root, then B and C, and caches each under its lower-cased full path. Only
    /// BasicFolderType.Mail is accepted; any other type throws before the server is called.
    /// </summary>
    public FolderId GetOrCreateMailFolder(string folderPath, BasicFolderType folderType)
    {
        logger.Debug("CREATE FOLDER: " + folderPath);
        string fullPath = string.Empty;
        Dictionary<string, FolderId> cache;
        string currentName;
        FolderId parentId;
        string folderClass = "IPF.Note";
        // In public-folder mode with nesting on, a path that does not begin with the configured
        // nested name is placed under it. For example, nested name "Migrated" and path "Projects"
        // give "Migrated\Projects". The recursive calls for parent paths already start with the
        // name, so no second prefix is added.
        if (GetCurrentFolder() == StandardFolder.PublicFoldersRoot && configuration.ExchangeWsNestPublic && !string.IsNullOrEmpty(configuration.ExchangeWsNestedPublicName) && !folderPath.StartsWith(configuration.ExchangeWsNestedPublicName))
        {
            fullPath = configuration.ExchangeWsNestedPublicName;
        }

        // A separator is added only when both a prefix and a path exist. With no prefix, fullPath
        // is empty, StartsWith("") is true, and the path is used unchanged.
        if (!string.IsNullOrEmpty(folderPath) && !folderPath.StartsWith(fullPath) && !string.IsNullOrEmpty(fullPath))
        {
            fullPath += "\\";
        }

        fullPath += folderPath;
        cache = null;
        if (folderType.Equals(BasicFolderType.Mail))
        {
            // A full path equal, when lower-cased, to an unsupported folder's name or to the
            // contacts or calendar display name gets "_FOLDER" appended, so "Contacts" becomes
            // "Contacts_FOLDER". The check runs at every recursion level on that level's full
            // path.
            if (unsupportedFolders.ContainsKey(fullPath.ToLowerInvariant()))
            {
                fullPath += "_FOLDER";
            }

            cache = GetFolderPaths();
            folderClass = "IPF.Note";
        }
        else
        {
            throw new Exception("Not supported Folder type:" + folderType);
        }

        // Cache keys are lower-cased, so "Migrated\Projects" and "migrated\projects" resolve to
        // the same folder, while a folder created on the server keeps the caller's case.
        if (cache.ContainsKey(fullPath.ToLowerInvariant()))
        {
            logger.Debug("Folder found in Cache:" + fullPath);
            return cache[fullPath.ToLowerInvariant()];
        }

        string parentPath;
        FolderId createdId;
        if (fullPath.Contains("\\"))
        {
            // Splits at the last separator, so "Migrated\Projects\Alpha" gives the parent
            // "Migrated\Projects" and the name "Alpha".
            parentPath = fullPath.Substring(0, fullPath.LastIndexOf("\\"));
            currentName = fullPath.Substring(fullPath.LastIndexOf("\\") + 1);
            logger.Debug("CreateFolder Parent Name: " + parentPath);
            logger.Debug("CreateFolder Current Name: " + currentName);
            parentId = GetOrCreateMailFolder(parentPath, BasicFolderType.Mail);
            if (parentId == null)
            {
                throw new AutodiscoverException($"Unable to create folder with ID on email address: {folderPath}");
            }

            // A trailing separator, as in "Projects\", leaves an empty name, and the parent's id
            // is returned without creating anything.
            if (string.IsNullOrEmpty(currentName))
            {
                logger.Debug("Current is empty, return parent:");
                return parentId;
            }

            logger.Debug($"CreateFolder non existing Folder: {currentName} under Parent: {parentId.Id}");
            // Creation goes through CreateFolderOrRediscover, so a name clash on the server
            // triggers a full rediscovery and a second resolution of this path.
            createdId = CreateFolderOrRediscover(new Folder(currentName, folderClass), fullPath, parentId, folderType);
            // The key is checked again because a rediscovery inside CreateFolderOrRediscover may
            // already have cached this path during the call; adding it again would throw on the
            // duplicate key.
            if (!cache.ContainsKey(fullPath.ToLowerInvariant()))
            {
                cache.Add(fullPath.ToLowerInvariant(), createdId);
            }

            return createdId;
        }
        else
        {
            logger.Debug("CreateFolder directly under PublicFoldersRoot: " + fullPath);
            // A path without a separator is created directly under the public folders root,
            // addressed without a mailbox, whatever the current root is.
            FolderId rootChildId = CreateFolderOrRediscover(new Folder(fullPath, folderClass), fullPath, new StandardFolderId(StandardFolder.PublicFoldersRoot), folderType);
            if (!cache.ContainsKey(fullPath.ToLowerInvariant()))
            {
                cache.Add(fullPath.ToLowerInvariant(), rootChildId);
            }

            return rootChildId;
        }
    }
  
    /// <summary>
    /// Uses the current discovery root as the parent folder.
    /// </summary>
    public FolderId GetOrCreateFolder(string folderPath, bool isInbox, bool isSentItems, bool isDeletedItems, bool isDrafts)
    {
        return GetOrCreateFolder(folderPath, isInbox, isSentItems, isDeletedItems, isDrafts, GetCurrentFolder());
    }
   
    /// <summary>
    /// Resolves a mail folder path under a given standard folder and creates missing levels top
    /// down, as GetOrCreateMailFolder does. It first prefixes the path with the alias or display
    /// name of the standard folder that the flags select. It creates with plain CreateFolder, so a
    /// server-side name clash reaches the caller instead of triggering rediscovery.
    /// </summary>
    public FolderId GetOrCreateFolder(string folderPath, bool isInbox, bool isSentItems, bool isDeletedItems, bool isDrafts, StandardFolder parentFolder)
    {
        logger.Debug("CREATE FOLDER: " + folderPath);
        string fullPath = string.Empty;
        // Public-folder nesting takes precedence. Only when nesting is off or unnamed does
        // parentFolder choose the prefix, and parents outside the three switch cases get no
        // prefix.
        if (GetCurrentFolder() == StandardFolder.PublicFoldersRoot && configuration.ExchangeWsNestPublic && !string.IsNullOrEmpty(configuration.ExchangeWsNestedPublicName))
        {
            if (!folderPath.StartsWith(configuration.ExchangeWsNestedPublicName))
            {
                fullPath = configuration.ExchangeWsNestedPublicName;
            }
        }
        else
        {
            switch (parentFolder)
            {
                // For the mailbox root, the prefixes are the alias names that ProcessRootFolder
                // caches for the sent items, inbox, drafts and deleted items roots. Only the first
                // set flag counts, in that order. For example, isInbox with "Projects\Alpha" gives
                // "mailFolderRoot\Projects\Alpha". Its recursion ends at the key "mailfolderroot",
                // which is cached only after a StartDiscovery walk.
                case StandardFolder.MailboxRoot:
                {
                    if (isSentItems)
                    {
                        if (!folderPath.StartsWith("rootRSSFeeds"))
                        {
                            fullPath = "rootRSSFeeds";
                        }
                    }
                    else if (isInbox)
                    {
                        if (!folderPath.StartsWith("mailFolderRoot"))
                        {
                            fullPath = "mailFolderRoot";
                        }
                    }
                    else if (isDrafts)
                    {
                        if (!folderPath.StartsWith("Recoverableitemsroot"))
                        {
                            fullPath = "Recoverableitemsroot";
                        }
                    }
                    else if (isDeletedItems && !folderPath.StartsWith("Root"))
                    {
                        fullPath = "Root";
                    }

                    break;
                }

                // In the archive, the prefixes are the display names read by DiscoverFolders.
                // Discovery with content caches those names and also stores subfolder paths under
                // them.
                case StandardFolder.ArchiveMsgFolderRoot:
                {
                    if (isSentItems)
                    {
                        if (!folderPath.StartsWith(GetSentItemsName()))
                        {
                            fullPath = GetSentItemsName();
                        }
                    }
                    else if (isInbox)
                    {
                        if (!folderPath.StartsWith(GetInboxName()))
                        {
                            fullPath = GetInboxName();
                        }
                    }
                    else if (isDrafts)
                    {
                        if (!folderPath.StartsWith(GetDraftsName()))
                        {
                            fullPath = GetDraftsName();
                        }
                    }
                    else if (isDeletedItems && !folderPath.StartsWith(GetDeletedItemsName()))
                    {
                        fullPath = GetDeletedItemsName();
                    }

                    break;
                }

                case StandardFolder.RecoverableItemsRoot:
                {
                    if (!folderPath.StartsWith("RecoverableItemsRoot"))
                    {
                        fullPath = "RecoverableItemsRoot";
                    }

                    break;
                }
            }
        }

        if (!string.IsNullOrEmpty(folderPath) && !folderPath.StartsWith(fullPath) && !string.IsNullOrEmpty(fullPath))
        {
            fullPath += "\\";
        }

        fullPath += folderPath;
        // The suffix rule runs on the prefixed path. "mailFolderRoot\Contacts" does not match the
        // "contacts" key and is left as it is, while an unprefixed "Contacts" gets "_FOLDER".
        if (unsupportedFolders.ContainsKey(fullPath.ToLowerInvariant()))
        {
            fullPath += "_FOLDER";
        }

        if (GetFolderPaths().ContainsKey(fullPath.ToLowerInvariant()))
        {
            logger.Debug("Folder found in Cache:" + fullPath);
            return GetFolderPaths()[fullPath.ToLowerInvariant()];
        }

        string parentPath, currentName;
        FolderId parentId, createdId;
        if (fullPath.Contains("\\"))
        {
            parentPath = fullPath.Substring(0, fullPath.LastIndexOf("\\"));
            currentName = fullPath.Substring(fullPath.LastIndexOf("\\") + 1);
            logger.Debug("CreateFolder Parent Name: " + parentPath);
            logger.Debug("CreateFolder Current Name: " + currentName);
            // The flags and parentFolder are passed down unchanged. The parent path already starts
            // with the chosen prefix, so no second prefix is added on the way up.
            parentId = GetOrCreateFolder(parentPath, isInbox, isSentItems, isDeletedItems, isDrafts, parentFolder);
            if (parentId == null)
            {
                throw new AutodiscoverException($"Unable to create folder with ID on email address: {folderPath}");
            }

            if (string.IsNullOrEmpty(currentName))
            {
                logger.Debug("Current is empty, return parent:");
                return parentId;
            }

            logger.Debug($"CreateFolder non existing Folder: {currentName} under Parent: {parentId.Id}");
            // A server error from this call propagates to the caller. The id is cached only after
            // creation succeeds.
            createdId = exchangeService.CreateFolder(new Folder(currentName, "IPF.Note"), parentId);
            if (!GetFolderPaths().ContainsKey(fullPath.ToLowerInvariant()))
            {
                GetFolderPaths().Add(fullPath.ToLowerInvariant(), createdId);
            }

            return createdId;
        }
        else
        {
            logger.Debug("CreateFolder directly under PublicFoldersRoot: " + fullPath);
            // A path without a separator is created as a folder of that name directly in
            // parentFolder. This includes a bare prefix such as "mailFolderRoot" that is missing
            // from the cache.
            FolderId rootChildId = exchangeService.CreateFolderInStandardFolder(new Folder(fullPath, "IPF.Note"), parentFolder);
            if (!GetFolderPaths().ContainsKey(fullPath.ToLowerInvariant()))
            {
                GetFolderPaths().Add(fullPath.ToLowerInvariant(), rootChildId);
            }

            return rootChildId;
        }
    }
  
    /// <summary>
    /// Creates one folder and, on failure, decides by the message text: the XML message for a
    /// ServiceRequestException, otherwise the exception message. "ErrorFolderExists" clears every
    /// cache, re-runs discovery with content collection (so all items are collected again) and
    /// resolves the path once more. "ErrorFullSyncRequired" becomes a new exception asking for a
    /// retry. Anything else is rethrown with its stack unchanged.
    /// </summary>
    private FolderId CreateFolderOrRediscover(Folder folder, string folderPath, FolderId parentId, BasicFolderType folderType)
    {
        try
        {
            return exchangeService.CreateFolder(folder, parentId);
        }
        catch (Exception exception)
        {
            string message = string.Empty;
            if (exception is ServiceRequestException)
            {
                message = ((ServiceRequestException) exception).XmlMessage;
            }
            else
            {
                message = exception.Message;
            }

            if (message.Contains("ErrorFolderExists"))
            {
                ResetCaches();
                // The retry depends on rediscovery having stored this path's lower-cased key in
                // folderPaths. Discovery with content stores the path of each mail folder it
                // walks, so an existing folder is then returned from the cache.
                DiscoverFolders(false, true);
                return GetOrCreateMailFolder(folderPath, folderType);
            }

            if (message.Contains("ErrorFullSyncRequired"))
            {
                throw new Exception("ErrorFullSyncRequired try again");
            }

            throw;
        }
    }
  
    /// <summary>
    /// Finds or creates a calendar by name. InternalCalendar.MAIN_CALENDAR stands for the default
    /// calendar: it is cached under "mainCalendar" and, when missing, created under the discovered
    /// calendar display name. In the archive, the default calendar sits directly under the archive
    /// root and every other calendar is created inside it. Resolving "Team" there first resolves or
    /// creates the default calendar, then creates "Team" below it and caches it as "team".
    /// </summary>
    public FolderId GetOrCreateCalendar(string calendarName)
    {
        logger.Debug("GetCalendarFolderForUser: " + calendarName);
        // The key comes from the name as passed, so the default calendar is also cached under the
        // lower-cased MAIN_CALENDAR value as well as under "mainCalendar".
        string key = calendarName.ToLower();
        bool isMainFolder = false;
        if (calendarName.Equals(InternalCalendar.MAIN_CALENDAR))
        {
            if (GetCalendarFolders().ContainsKey("mainCalendar"))
            {
                return GetCalendarFolders()["mainCalendar"];
            }

            calendarName = GetCalendarName();
            isMainFolder = true;
        }
        else if (GetCalendarFolders().ContainsKey(key))
        {
            return GetCalendarFolders()[key];
        }

        // Outside the archive, every calendar, the default one included, is created below the
        // Calendar standard folder of the user's mailbox, or of the public store in public-folder
        // mode.
        FolderId parentId = GetStandardFolderId(StandardFolder.Calendar);
        if (GetCurrentFolder() == StandardFolder.ArchiveMsgFolderRoot)
        {
            parentId = isMainFolder ? GetStandardFolderId(StandardFolder.ArchiveMsgFolderRoot) : GetOrCreateCalendar(InternalCalendar.MAIN_CALENDAR);
        }

        // Created through the private CreateFolder, so a server error reaches the caller, and
        // nothing is cached unless creation succeeded.
        FolderId folderId = CreateFolder(calendarName, "IPF.Appointment", parentId);
        GetCalendarFolders()[key] = folderId;
        if (isMainFolder)
        {
            GetCalendarFolders()["mainCalendar"] = folderId;
        }

        return folderId;
    }
  
    /// <summary>
    /// Follows the calendar scheme. The default contacts folder is requested with the exact,
    /// case-sensitive name "contacts" and cached under "ContactFolderRoot". New folders get the
    /// "IPF.Contact" class.
    /// </summary>
    public FolderId GetOrCreateContacts(string folderName)
    {
        logger.Debug("GetContactFolderForUser: " + folderName);
        string key = folderName.ToLower();
        bool isMainFolder = false;
        if (folderName.Equals("contacts"))
        {
            if (GetContactFolders().ContainsKey("ContactFolderRoot"))
            {
                return GetContactFolders()["ContactFolderRoot"];
            }

            folderName = GetContactsName();
            isMainFolder = true;
        }
        else if (GetContactFolders().ContainsKey(key))
        {
            return GetContactFolders()[key];
        }

        FolderId parentId = GetStandardFolderId(StandardFolder.Contacts);
        if (GetCurrentFolder() == StandardFolder.ArchiveMsgFolderRoot)
        {
            parentId = isMainFolder ? GetStandardFolderId(StandardFolder.ArchiveMsgFolderRoot) : GetOrCreateContacts("contacts");
        }

        FolderId folderId = CreateFolder(folderName, "IPF.Contact", parentId);
        GetContactFolders()[key] = folderId;
        if (isMainFolder)
        {
            GetContactFolders()["ContactFolderRoot"] = folderId;
        }

        return folderId;
    }
  
    /// <summary>
    /// Follows the calendar scheme. An empty name requests the default tasks folder, which is
    /// cached under "mainTasks" and under the empty key. Folders get the "IPF.Journal" class, the
    /// one discovery reads as tasks. A null name throws at ToLower before the empty check is
    /// reached.
    /// </summary>
    public FolderId GetOrCreateTasks(string folderName)
    {
        logger.Debug("GetJournalFolderToExport: " + folderName);
        string key = folderName.ToLower();
        bool isMainFolder = false;
        if (string.IsNullOrEmpty(folderName))
        {
            if (GetTaskFolders().ContainsKey("mainTasks"))
            {
                return GetTaskFolders()["mainTasks"];
            }

            folderName = GetTasksName();
            isMainFolder = true;
        }
        else if (GetTaskFolders().ContainsKey(key))
        {
            return GetTaskFolders()[key];
        }

        FolderId parentId = GetStandardFolderId(StandardFolder.Tasks);
        if (GetCurrentFolder() == StandardFolder.ArchiveMsgFolderRoot)
        {
            parentId = isMainFolder ? GetStandardFolderId(StandardFolder.ArchiveMsgFolderRoot) : GetOrCreateTasks(string.Empty);
        }

        FolderId folderId = CreateFolder(folderName, "IPF.Journal", parentId);
        GetTaskFolders()[key] = folderId;
        if (isMainFolder)
        {
            GetTaskFolders()["mainTasks"] = folderId;
        }

        return folderId;
    }
  
    /// <summary>
    /// Follows the tasks scheme with the key "mainNotes" and the class "IPF.Note.OutlookHomepage".
    /// </summary>
    public FolderId GetOrCreateNotes(string folderName)
    {
        logger.Debug("GetRSSFeedfolderToExport: " + folderName);
        string key = folderName.ToLower();
        bool isMainFolder = false;
        if (string.IsNullOrEmpty(folderName))
        {
            if (GetNoteFolders().ContainsKey("mainNotes"))
            {
                return GetNoteFolders()["mainNotes"];
            }

            // When discovery never learned the notes folder's name, for instance because it was
            // not found, the default is created as "Notes".
            folderName = GetNotesName() ?? "Notes";
            isMainFolder = true;
        }
        else if (GetNoteFolders().ContainsKey(key))
        {
            return GetNoteFolders()[key];
        }

        FolderId parentId = GetStandardFolderId(StandardFolder.Notes);
        if (GetCurrentFolder() == StandardFolder.ArchiveMsgFolderRoot)
        {
            parentId = isMainFolder ? GetStandardFolderId(StandardFolder.ArchiveMsgFolderRoot) : GetOrCreateNotes(string.Empty);
        }

        FolderId folderId = CreateFolder(folderName, "IPF.Note.OutlookHomepage", parentId);
        GetNoteFolders()[key] = folderId;
        if (isMainFolder)
        {
            GetNoteFolders()["mainNotes"] = folderId;
        }

        return folderId;
    }
  
    /// <summary>
    /// In public-folder mode the standard folder is addressed on its own. Otherwise it is tied to
    /// the mailbox of exchangeService.UserEmail, so folder listing and creation act on that user's
    /// mailbox.
    /// </summary>
    public StandardFolderId GetStandardFolderId(StandardFolder folder)
    {
        if (GetCurrentFolder() == StandardFolder.PublicFoldersRoot)
        {
            return new StandardFolderId(folder);
        }

        return new StandardFolderId(folder, new Mailbox(exchangeService.UserEmail));
    }
  
    /// <summary>
    /// A single create call without cache update or error handling; callers cache the result
    /// themselves.
    /// </summary>
    private FolderId CreateFolder(string folderName, string folderClass, FolderId parentId)
    {
        return exchangeService.CreateFolder(new Folder(folderName, folderClass), parentId);
    }
  
    /// <summary>
    /// Walks the current root. Outside public-folder mode it first reads the well-known folders so
    /// that ProcessRootFolder can recognise them. It then processes the recoverable-items root when
    /// that is included, and pages through the current root's children when the mailbox is
    /// included. collectContent decides whether items are collected, record names lower-cased and
    /// path keys cached.
    /// </summary>
    private void DiscoverFolders(bool retrieveFullStructure, bool collectContent)
    {
        logger.Debug("ConfigureFoldersInExportCategory START");
        Folder standardFolder;
        // Default folder property paths are enough here, because only the id and display name of
        // each standard folder are read.
        FolderShape folderShape = new FolderShape(PropertyPathCatalog.GetFolderDefaultPaths());
        if (GetCurrentFolder() != StandardFolder.PublicFoldersRoot)
        {
            if (IncludesMailbox())
            {
                logger.Debug("search comm folders introvert ");
                // The nine reads before Notes run in a fixed order without a catch, so a failure
                // on any of them ends discovery before any folder is walked.
                standardFolder = exchangeService.GetFolder(StandardFolder.Inbox, folderShape);
                SetInboxId(standardFolder.FolderId);
                SetInboxName(standardFolder.DisplayName);
                logger.Debug($"Calendar: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                standardFolder = exchangeService.GetFolder(StandardFolder.SentItems, folderShape);
                SetSentItemsId(standardFolder.FolderId.Id);
                SetSentItemsName(standardFolder.DisplayName);
                logger.Debug($"Contacts: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                standardFolder = exchangeService.GetFolder(StandardFolder.DeletedItems, folderShape);
                SetDeletedItemsId(standardFolder.FolderId.Id);
                SetDeletedItemsName(standardFolder.DisplayName);
                logger.Debug($"Inbox: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                standardFolder = exchangeService.GetFolder(StandardFolder.Drafts, folderShape);
                SetDraftsId(standardFolder.FolderId.Id);
                SetDraftsName(standardFolder.DisplayName);
                logger.Debug($"Journal: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                standardFolder = exchangeService.GetFolder(StandardFolder.Outbox, folderShape);
                SetOutboxId(standardFolder.FolderId.Id);
                SetOutboxName(standardFolder.DisplayName);
                logger.Debug($"Root: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                standardFolder = exchangeService.GetFolder(StandardFolder.JunkEmail, folderShape);
                SetJunkId(standardFolder.FolderId.Id);
                SetJunkName(standardFolder.DisplayName);
                logger.Debug($"MsgFolderRoot: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                standardFolder = exchangeService.GetFolder(StandardFolder.Calendar, folderShape);
                SetCalendarId(standardFolder.FolderId.Id);
                SetCalendarName(standardFolder.DisplayName);
                logger.Debug($"SentItems: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                standardFolder = exchangeService.GetFolder(StandardFolder.Contacts, folderShape);
                SetContactsId(standardFolder.FolderId.Id);
                SetContactsName(standardFolder.DisplayName);
                logger.Debug($"Tasks: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                standardFolder = exchangeService.GetFolder(StandardFolder.Tasks, folderShape);
                SetTasksId(standardFolder.FolderId.Id);
                SetTasksName(standardFolder.DisplayName);
                logger.Debug($"Notes: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                // The Notes folder may be absent. When the wrapped ServiceRequestException reports
                // ErrorFolderNotFound, the notes name falls back to "Notes" and the id keeps its
                // previous value. Any other ExchangeServerException is caught as well and changes
                // nothing.
                try
                {
                    standardFolder = exchangeService.GetFolder(StandardFolder.Notes, folderShape);
                    SetNotesId(standardFolder.FolderId.Id);
                    SetNotesName(standardFolder.DisplayName);
                    logger.Debug($"RSSFeeds: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
                }
                catch (ExchangeServerException exception)
                {
                    if (exception.InnerException != null)
                    {
                        ServiceRequestException requestException = exception.InnerException as ServiceRequestException;
                        if (requestException != null && "ErrorFolderNotFound".Equals(requestException.ResponseCode))
                        {
                            logger.Debug("RSSFeeds Subfolder not found, using root");
                            SetNotesName("Notes");
                        }
                    }
                }

                // Registering the contacts and calendar display names as unsupported makes a mail
                // folder path with either name get the "_FOLDER" suffix in the GetOrCreate mail
                // methods.
                unsupportedFolders[GetContactsName().ToLowerInvariant()] = new FolderId();
                unsupportedFolders[GetCalendarName().ToLowerInvariant()] = new FolderId();
            }

            if (IncludesRecoverableItems())
            {
                standardFolder = exchangeService.GetFolder(StandardFolder.RecoverableItemsRoot, folderShape);
                SetRecoverableItemsId(standardFolder.FolderId.Id);
                SetRecoverableItemsName(standardFolder.DisplayName);
                logger.Debug($"Recoverableitemsroot: {standardFolder.FolderId.Id} and display name: {standardFolder.DisplayName}");
            }
        }
        else
        {
            logger.Debug("Export folders from PublicFolderRoot");
        }

        // Runs in every mode, public-folder mode included, and before the mailbox children are
        // walked. GetRecoverableRootFolder picks the mailbox or archive dumpster, and
        // isRecoverable gives its generic mail folders the Recoverable type.
        if (IncludesRecoverableItems())
        {
            ProcessRootFolder(exchangeService.GetFolder(GetRecoverableRootFolder()), collectContent, true);
        }

        if (IncludesMailbox())
        {
            // Children are fetched 1000 at a time with offset paging. Each response's
            // IndexedPagingOffset starts the next page until IncludesLastItemInRange is true.
            PageView firstPage = new IndexedPageView
            {
                MaxEntriesReturned = 1000
            };
            PageView pageView = firstPage;
            FolderShape rootShape = new FolderShape(ShapeType.AllProperties);
            // A structure-only archive walk adds a Mail record with an empty name for the archive
            // root itself, which SelectFolderRecords can then find with the name "" and the type
            // Mail. A failure here is only logged, and the walk goes on.
            if (GetCurrentFolder() == StandardFolder.ArchiveMsgFolderRoot && !collectContent)
            {
                try
                {
                    Folder rootFolder = exchangeService.GetFolder(GetCurrentFolder(), rootShape);
                    logger.Debug($"GetFolder public root: {rootFolder.FolderId}");
                    FolderInfo rootRecord = new FolderInfo();
                    rootRecord.SetFolderId(rootFolder.FolderId);
                    rootRecord.SetFolderType(BasicFolderType.Mail);
                    rootRecord.SetFolderName(string.Empty);
                    folders.Add(rootRecord);
                }
                catch (Exception exception)
                {
                    logger.Warn(exception,
                        $"Cannot get child folder count of public root folder of one of the migration users {userConfiguration}");
                }
            }

            // Each returned folder is handled as a top-level folder; deeper levels are reached
            // through the recursion started in ProcessRootFolder.
            FindFolderResponse response = exchangeService.FindFolder(GetStandardFolderId(GetCurrentFolder()), rootShape, pageView);
            logger.Debug($"Root folders: {response.Folders.Count} in {GetCurrentFolder()}");
            for (int i = 0; i < response.Folders.Count; i++)
            {
                Folder folder = response.Folders[i];
                logger.Debug($"Folder.ID: {folder.FolderId.Id} and display name: {folder.DisplayName}");
                ProcessRootFolder(folder, collectContent, false);
            }

            while (!response.IncludesLastItemInRange)
            {
                logger.Debug("findfolderresponse incomplete, next loop:");
                PageView nextPage = new IndexedPageView(response.IndexedPagingOffset)
                {
                    MaxEntriesReturned = 1000
                };
                pageView = nextPage;
                response = exchangeService.FindFolder(GetStandardFolderId(GetCurrentFolder()), rootShape, pageView);
                logger.Debug($"Number of folders: {response.Folders.Count}");
                for (int j = 0; j < response.Folders.Count; j++)
                {
                    Folder folder = response.Folders[j];
                    logger.Debug($"Folder.ID: {folder.FolderId.Id} and display name: {folder.DisplayName}");
                    ProcessRootFolder(folder, collectContent, false);
                }
            }
        }

        logger.Trace("ConfigureFoldersInExportCategory folders configured:",
            collectContent ? "All Folders From Public Root" : "Introvert folders can be migrated");
        foreach (FolderInfo info in folders)
        {
            logger.Trace($"Name: {info.GetFolderName()} type: {info.GetFolderType()} id: {info.GetFolderId()}");
        }
    }

    /// <summary>
    /// True for every setting except SecondaryDumpsterOnly.
    /// </summary>
    private bool IncludesMailbox()
    {
        return !(configuration.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.SecondaryDumpsterOnly);
    }
  
    /// <summary>
    /// Together with IncludesMailbox, SecondaryDumpsterOnly walks only the dumpster,
    /// PrimaryAndSecondaryDumpster walks both, and any other value walks only the mailbox.
    /// </summary>
    private bool IncludesRecoverableItems()
    {
        return configuration.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.PrimaryAndSecondaryDumpster ||
               configuration.ExchangeWsIncludeRecoverableMailItems == RecoverableItemsMigration.SecondaryDumpsterOnly;
    }
  
    /// <summary>
    /// MailboxRoot maps to its own recoverable items root; every other current root, public folders
    /// included, maps to the archive's.
    /// </summary>
    public StandardFolder GetRecoverableRootFolder()
    {
        if (GetCurrentFolder() == StandardFolder.MailboxRoot)
        {
            return StandardFolder.RecoverableItemsRoot;
        }

        return StandardFolder.ArchiveRecoverableItemsRoot;
    }
  
    /// <summary>
    /// Classifies one top-level folder by class. Mail-like classes become path-cache entries and
    /// mail records, with well-known folders recorded under fixed aliases. Calendar, contacts,
    /// journal and notes classes fill their own dictionaries. Any other class is only registered as
    /// unsupported. When content is collected, the folder's items are gathered, and matching
    /// children are walked through ProcessSubFolders.
    /// </summary>
    private void ProcessRootFolder(Folder folder, bool collectContent, bool isRecoverable)
    {
        logger.Debug("CLASS: {0}, ISHIDDEN {1}, ISREADONLY {2}, DISPLAYNAME {3} TOTAL {4}", folder.FolderClass, folder.IsHidden,
            folder.IsReadOnly, folder.DisplayName, folder.TotalCount);
        BasicFolderType folderType = BasicFolderType.Undefined;
        // Hidden and read-only folders are skipped together with all their children.
        if (folder.IsHidden || folder.IsReadOnly)
        {
            return;
        }

        // With content collection, names are lower-cased to match the cache keys and paths built
        // from them. Structure-only walks keep the display case for record names.
        string folderName = collectContent ? folder.DisplayName.ToLower() : folder.DisplayName;
        bool omitParentPath = true;
        string folderClass = folder.FolderClass;
        // A folder without a class is treated as "IPF.Imap", that is, as mail.
        if (string.IsNullOrEmpty(folderClass))
        {
            folderClass = "IPF.Imap";
        }

        switch (folderClass)
        {
            case "IPF.Contact.OutlookHomepage":
            case "IPF.Imap":
            case "IPF.StickyNote":
            case "IPF.Imap.Imap":
            case "IPF.Note":
            case "IPF.Task.OutlookHomepage":
            {
                // Mail folders, children included, are skipped when neither mail migration nor
                // channel export to email is on.
                if (!ShouldProcessMail())
                {
                    return;
                }

                // A folder with an empty id is neither recorded nor cached and keeps folderType
                // Undefined. With content, its messages are still collected and its children still
                // walked.
                if (!string.IsNullOrEmpty(folder.FolderId.Id))
                {
                    // Each well-known root gets an alias name and an empty record name. With
                    // collectContent it is cached under the lower-cased alias and under its display
                    // name. An alias that is already cached is overwritten.
                    if (IsStandardFolder(folder, GetInboxId()?.Id, GetInboxName()))
                    {
                        logger.Debug("FOUND MSGFOLDER ROOT: {0} -> {1}", "mailFolderRoot", folder.FolderId.Id);
                        if (collectContent)
                        {
                            GetFolderPaths()["mailfolderroot"] = folder.FolderId;
                            GetFolderPaths()[GetInboxName().ToLowerInvariant()] = folder.FolderId;
                        }

                        folderName = "mailFolderRoot";
                        folderType = BasicFolderType.Custom;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(folderType);
                        info.SetFolderName(string.Empty);
                        folders.Add(info);
                    }
                    else if (IsStandardFolder(folder, GetSentItemsId(), GetSentItemsName()))
                    {
                        logger.Debug("RSSF FOUND MSGFOLDER ROOT: {0} -> {1}", "rootRSSFeeds", folder.FolderId.Id);
                        if (collectContent)
                        {
                            GetFolderPaths()["rootrssfeeds"] = folder.FolderId;
                            GetFolderPaths()[GetSentItemsName().ToLowerInvariant()] = folder.FolderId;
                        }

                        folderName = "rootRSSFeeds";
                        folderType = BasicFolderType.Todo;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(folderType);
                        info.SetFolderName(string.Empty);
                        folders.Add(info);
                    }
                    else if (IsStandardFolder(folder, GetDraftsId(), GetDraftsName()))
                    {
                        logger.Debug("FOUND Recoverableitemsroot ROOT: {0} -> {1}", "Recoverableitemsroot", folder.FolderId.Id);
                        if (collectContent)
                        {
                            GetFolderPaths()["recoverableitemsroot"] = folder.FolderId;
                            GetFolderPaths()[GetDraftsName().ToLowerInvariant()] = folder.FolderId;
                        }

                        // Only the record gets NestedPublicRoot, and folderType stays Undefined. A
                        // structure-only walk therefore does not visit the drafts children, and
                        // with content they inherit Undefined.
                        folderName = "Recoverableitemsroot";
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.NestedPublicRoot);
                        info.SetFolderName(string.Empty);
                        folders.Add(info);
                    }
                    else if (IsStandardFolder(folder, GetDeletedItemsId(), GetDeletedItemsName()))
                    {
                        logger.Debug("FOUND Root: {0} -> {1}", "Root", folder.FolderId.Id);
                        if (collectContent)
                        {
                            GetFolderPaths()["root"] = folder.FolderId;
                            GetFolderPaths()[GetDeletedItemsName().ToLowerInvariant()] = folder.FolderId;
                        }

                        folderName = "Root";
                        folderType = BasicFolderType.CustomRoot;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.CustomRoot);
                        info.SetFolderName(string.Empty);
                        folders.Add(info);
                    }
                    else if (IsStandardFolder(folder, GetRecoverableItemsId(), GetRecoverableItemsName()))
                    {
                        logger.Debug("FOUND RecoverableItemsRoot: {0} -> {1}", "RecoverableItemsRoot", folder.FolderId.Id);
                        if (collectContent)
                        {
                            GetFolderPaths()["recoverableitemsroot"] = folder.FolderId;
                            GetFolderPaths()[GetRecoverableItemsName().ToLowerInvariant()] = folder.FolderId;
                        }

                        folderName = "RecoverableItemsRoot";
                        folderType = BasicFolderType.Recoverable;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.Recoverable);
                        info.SetFolderName(string.Empty);
                        folders.Add(info);
                    }
                    else
                    {
                        // Junk and outbox are cached by display name when content is collected,
                        // but they get no record, no item collection and no subfolder walk.
                        if (IsStandardFolder(folder, GetJunkId(), GetJunkName()))
                        {
                            if (collectContent)
                            {
                                logger.Debug($"FOUND PROTECTED MSGFOLDER ROOT: {GetJunkName()} -> {folder.FolderId.Id}");
                                GetFolderPaths()[GetJunkName().ToLowerInvariant()] = folder.FolderId;
                                return;
                            }

                            logger.Debug("FOUND PROTECTED MSGFOLDER ROOT: archive");
                            return;
                        }

                        if (IsStandardFolder(folder, GetOutboxId(), GetOutboxName()))
                        {
                            if (collectContent)
                            {
                                logger.Debug($"FOUND SHARED MSGFOLDER ROOT: {GetOutboxName()} -> {folder.FolderId.Id}");
                                GetFolderPaths()[GetOutboxName().ToLowerInvariant()] = folder.FolderId;
                                return;
                            }

                            logger.Debug("FOUND SHARED MSGFOLDER ROOT: archive");
                            return;
                        }

                        // Any other mail root is cached under its lower-cased name only if that
                        // key is new, so the first folder wins. It is recorded as Mail, or as
                        // Recoverable with an empty name when it came from the dumpster walk.
                        // omitParentPath turns false, so its children's paths carry its name, such
                        // as "Archive\Sub", even in a structure-only walk.
                        logger.Debug($"Found Name: {folderName} and id: {folder.FolderId.Id}");
                        if (collectContent)
                        {
                            string pathKey = folderName.ToLowerInvariant();
                            if (!GetFolderPaths().ContainsKey(pathKey))
                            {
                                GetFolderPaths().Add(pathKey, folder.FolderId);
                            }
                        }

                        folderType = isRecoverable ? BasicFolderType.Recoverable : BasicFolderType.Mail;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(folderType);
                        info.SetFolderName(isRecoverable ? string.Empty : folderName);
                        folders.Add(info);
                        omitParentPath = false;
                    }
                }

                // Messages are keyed with folderName as the public-folder key suffix, so a
                // standard root contributes its alias.
                if (collectContent)
                {
                    CollectMailMessages(folder, folderName);
                }

                // Children are walked only when there are any and, in a structure-only walk, only
                // when the folder got a type; roots left Undefined stop here.
                if (folder.ChildFolderCount <= 0 || (!collectContent && folderType == BasicFolderType.Undefined))
                {
                    return;
                }

                logger.Debug("iterate through subfolders: " + folder.ChildFolderCount);
                ProcessSubFolders(folder.FolderId, folderName, folderType, collectContent, omitParentPath);
                return;
            }

            // Gated by ProcessCalendar. The default calendar is cached under "mainCalendar" and
            // its display name and recorded as "Calendar". Another calendar is recorded as
            // CalendarSub only if its lower-cased name is new, so a second root calendar with the
            // same name gets no record and no item collection.
            case "IPF.Appointment":
            {
                if (!userConfiguration.ProcessCalendar)
                {
                    return;
                }

                bool found = false;
                if (!string.IsNullOrEmpty(folder.FolderId.Id))
                {
                    if (IsStandardFolder(folder, GetCalendarId(), GetCalendarName()))
                    {
                        logger.Debug("FOUND CALENDAR ROOT: {0} -> {1}", "mainCalendar", folder.FolderId.Id);
                        GetCalendarFolders()["mainCalendar"] = folder.FolderId;
                        GetCalendarFolders()[GetCalendarName().ToLowerInvariant()] = folder.FolderId;
                        folderName = "mainCalendar";
                        folderType = BasicFolderType.Calendar;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.Calendar);
                        info.SetFolderName("Calendar");
                        folders.Add(info);
                        found = true;
                    }
                    else if (!GetCalendarFolders().ContainsKey(folder.DisplayName.ToLower()))
                    {
                        logger.Debug("FOLDER -> {0}={1}", folder.DisplayName.ToLower(), folder.FolderId.Id);
                        GetCalendarFolders()[folder.DisplayName.ToLower()] = folder.FolderId;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.CalendarSub);
                        info.SetFolderName(folder.DisplayName);
                        folders.Add(info);
                        found = true;
                    }
                }

                // Items are collected only from calendars recorded just above.
                if (found && collectContent)
                {
                    CollectCalendarItems(folder);
                }

                // For calendars other than the default, folderType stays Undefined, so only a walk
                // with content descends into their children.
                if (folder.ChildFolderCount <= 0 || (!collectContent && folderType == BasicFolderType.Undefined))
                {
                    return;
                }

                ProcessSubFolders(folder.FolderId, folderName, folderType, collectContent, omitParentPath);
                return;
            }

            // Follows the calendar pattern, gated by ProcessContacts. The default folder is cached
            // under "ContactFolderRoot" and recorded as "Contacts"; CollectContacts loads both
            // contacts and distribution lists.
            case "IPF.Contact":
            {
                if (!userConfiguration.ProcessContacts)
                {
                    return;
                }

                bool found = false;
                if (!string.IsNullOrEmpty(folder.FolderId.Id))
                {
                    if (IsStandardFolder(folder, GetContactsId(), GetContactsName()))
                    {
                        logger.Debug("FOUND CONTACTS ROOT: {0} -> {1}", "ContactFolderRoot", folder.FolderId.Id);
                        GetContactFolders()["ContactFolderRoot"] = folder.FolderId;
                        GetContactFolders()[GetContactsName().ToLowerInvariant()] = folder.FolderId;
                        folderName = "ContactFolderRoot";
                        folderType = BasicFolderType.Contacts;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.Contacts);
                        info.SetFolderName("Contacts");
                        folders.Add(info);
                        found = true;
                    }
                    else if (!GetContactFolders().ContainsKey(folder.DisplayName.ToLower()))
                    {
                        logger.Debug("FOLDER -> {0}={1}", folder.DisplayName.ToLower(), folder.FolderId.Id);
                        GetContactFolders()[folder.DisplayName.ToLower()] = folder.FolderId;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.ContactsSub);
                        info.SetFolderName(folder.DisplayName);
                        folders.Add(info);
                        found = true;
                    }
                }

                if (found && collectContent)
                {
                    CollectContacts(folder, collectContent);
                }

                if (folder.ChildFolderCount <= 0 || (!collectContent && folderType == BasicFolderType.Undefined))
                {
                    return;
                }

                ProcessSubFolders(folder.FolderId, folderName, folderType, collectContent, omitParentPath);
                return;
            }

            // Follows the calendar pattern for the "IPF.Journal" class, gated by ProcessTasks,
            // with the default cached under "mainTasks" and recorded as "Tasks".
            case "IPF.Journal":
            {
                if (!userConfiguration.ProcessTasks)
                {
                    return;
                }

                bool found = false;
                if (!string.IsNullOrEmpty(folder.FolderId.Id))
                {
                    if (IsStandardFolder(folder, GetTasksId(), GetTasksName()))
                    {
                        logger.Debug("FOUND TASKS ROOT: {0} -> {1}", "mainTasks", folder.FolderId.Id);
                        GetTaskFolders()["mainTasks"] = folder.FolderId;
                        GetTaskFolders()[GetTasksName().ToLowerInvariant()] = folder.FolderId;
                        folderName = "mainTasks";
                        folderType = BasicFolderType.Journal;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.Journal);
                        info.SetFolderName("Tasks");
                        folders.Add(info);
                        found = true;
                    }
                    else if (!GetTaskFolders().ContainsKey(folder.DisplayName.ToLower()))
                    {
                        logger.Debug("FOLDER -> {0}={1}", folder.DisplayName.ToLower(), folder.FolderId.Id);
                        GetTaskFolders()[folder.DisplayName.ToLower()] = folder.FolderId;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.JournalSub);
                        info.SetFolderName(folder.DisplayName);
                        folders.Add(info);
                        found = true;
                    }
                }

                if (found && collectContent)
                {
                    CollectTaskItems(folder);
                }

                if (folder.ChildFolderCount <= 0 || (!collectContent && folderType == BasicFolderType.Undefined))
                {
                    return;
                }

                ProcessSubFolders(folder.FolderId, folderName, folderType, collectContent, omitParentPath);
                return;
            }

            // Follows the calendar pattern, gated by ProcessNotes. Matching is exact, so this
            // class does not fall into the "IPF.Note" mail case.
            case "IPF.Note.OutlookHomepage":
            {
                if (!userConfiguration.ProcessNotes)
                {
                    return;
                }

                bool found = false;
                if (!string.IsNullOrEmpty(folder.FolderId.Id))
                {
                    if (IsStandardFolder(folder, GetNotesId(), GetNotesName()))
                    {
                        logger.Debug("FOUND NOTES ROOT: {0} -> {1}", "mainNotes", folder.FolderId.Id);
                        GetNoteFolders()["mainNotes"] = folder.FolderId;
                        GetNoteFolders()[GetNotesName().ToLowerInvariant()] = folder.FolderId;
                        folderName = "mainNotes";
                        folderType = BasicFolderType.Notes;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.Notes);
                        info.SetFolderName("Notes");
                        folders.Add(info);
                        found = true;
                    }
                    else if (!GetNoteFolders().ContainsKey(folder.DisplayName.ToLower()))
                    {
                        logger.Debug("FOLDER -> {0}={1}", folder.DisplayName.ToLower(), folder.FolderId.Id);
                        GetNoteFolders()[folder.DisplayName.ToLower()] = folder.FolderId;
                        FolderInfo info = new FolderInfo();
                        info.SetFolderId(folder.FolderId);
                        info.SetFolderType(BasicFolderType.NotesSub);
                        info.SetFolderName(folder.DisplayName);
                        folders.Add(info);
                        found = true;
                    }
                }

                if (found && collectContent)
                {
                    CollectNoteItems(folder);
                }

                if (folder.ChildFolderCount <= 0 || (!collectContent && folderType == BasicFolderType.Undefined))
                {
                    return;
                }

                ProcessSubFolders(folder.FolderId, folderName, folderType, collectContent, omitParentPath);
                return;
            }

            // The first folder with a given lower-cased name is registered, and later ones with
            // that name are not. The folder is neither recorded nor walked, and its name later
            // forces the "_FOLDER" suffix in the GetOrCreate mail methods.
            default:
            {
                if (!unsupportedFolders.ContainsKey(folder.DisplayName.ToLowerInvariant()))
                {
                    logger.Debug("Found Folder {0} for class {1} .. adding to hashtable", folder.DisplayName, folder.FolderClass);
                    unsupportedFolders.Add(folder.DisplayName.ToLowerInvariant(), folder.FolderId);
                }

                logger.Debug("Found Folder {0} for class {1} .. not adding to hashtable, not supported", folder.DisplayName, folder.FolderClass);
                return;
            }
        }
    }
  
    /// <summary>
    /// Mail folders are walked for mail migration or for channels exported as email or both.
    /// CollectMailMessages still requires ProcessMail, so a channel-only run maps mail folders
    /// without collecting their messages.
    /// </summary>
    private bool ShouldProcessMail()
    {
        return userConfiguration.ProcessMail || (userConfiguration.ProcessChannels && (configuration.ExportChannelMessageType == ExportChatMessage.Email ||
                                                           configuration.ExportChannelMessageType == ExportChatMessage.Both));
    }
  
    /// <summary>
    /// Decides whether a walked folder is a given well-known folder; public-folder mode has none.
    /// </summary>
    private bool IsStandardFolder(Folder folder, string folderId, string folderName)
    {
        if (GetCurrentFolder() == StandardFolder.PublicFoldersRoot)
        {
            return false;
        }

        // Without a stored id, display names are compared exactly and case-sensitively, and an
        // unknown name as well gives false.
        if (folderId == null)
        {
            if (folderName == null)
            {
                return false;
            }

            return folderName.Equals(folder.DisplayName);
        }

        // With an id, the folder matches by id. In the archive it also matches by display name, so
        // an archive folder named like the stored inbox name counts as the inbox whatever its id.
        return folderId.Equals(folder.FolderId.Id) || (GetCurrentFolder() == StandardFolder.ArchiveMsgFolderRoot && folderName.Equals(folder.DisplayName));
    }
  
    /// <summary>
    /// Pages through a folder's direct children 1000 at a time and passes each one to
    /// ProcessSubFolder with the parent's path and type. Together with ProcessSubFolder's
    /// recursion, the walk goes as deep as the folder tree.
    /// </summary>
    private void ProcessSubFolders(FolderId parentId, string parentPath, BasicFolderType parentType, bool collectContent, bool omitParentPath)
    {
        PageView pageView = new IndexedPageView
        {
            MaxEntriesReturned = 1000
        };
        int i, j;
        FolderShape folderShape = new FolderShape(ShapeType.AllProperties);
        logger.Debug("GET SUB CALENDARS");
        FindFolderResponse response = exchangeService.FindFolder(parentId, folderShape, pageView);
        logger.Debug($"Number of folders: {response.Folders.Count}");
        for (i = 0; i < response.Folders.Count; i++)
        {
            Folder folder = response.Folders[i];
            ProcessSubFolder(folder, parentPath, parentType, collectContent, omitParentPath);
        }

        while (!response.IncludesLastItemInRange)
        {
            pageView = new IndexedPageView(response.IndexedPagingOffset)
            {
                MaxEntriesReturned = 1000
            };
            logger.Debug("findfolderresponse incomplete, next loop:");
            response = exchangeService.FindFolder(parentId, folderShape, pageView);
            logger.Debug($"Number of folders: {response.Folders.Count}");
            for (j = 0; j < response.Folders.Count; j++)
            {
                Folder folder = response.Folders[j];
                ProcessSubFolder(folder, parentPath, parentType, collectContent, omitParentPath);
            }
        }
    }

    /// <summary>
    /// Classifies one child folder. Calendar, journal, notes and contact children are recorded as
    /// sub-folders by display name and not descended into. Mail-class children get a path, a
    /// derived type and a recursive walk. Other classes are ignored without being registered as
    /// unsupported.
    /// </summary>
    private void ProcessSubFolder(Folder folder, string parentPath, BasicFolderType parentType, bool collectContent, bool omitParentPath)
    {
        logger.Debug("CLASS: {0}, ISHIDDEN {1}, ISREADONLY {2}, DISPLAYNAME {3} BasicFolderType {4} TOTAL {5}",
            folder.FolderClass, folder.IsHidden, folder.IsReadOnly, folder.DisplayName, parentType, folder.TotalCount);
        // A child named exactly "Audits" under a dumpster parent is skipped together with its
        // children.
        if (parentType == BasicFolderType.Recoverable &&
            string.Equals("Audits", folder.DisplayName))
        {
            logger.Info("skipping recoverable folder audits");
            return;
        }

        // Children start with the parent's type; only the mail branch changes it.
        BasicFolderType folderType = parentType;
        if (folder.IsHidden || folder.IsReadOnly)
        {
            return;
        }

        string folderClass = folder.FolderClass;
        // An empty class counts as mail only under a mail-like parent. Under Root, Undefined or
        // the non-mail types, such a child falls to the default case and is skipped.
        if (string.IsNullOrEmpty(folderClass) && IsMailFolderType(folderType))
        {
            folderClass = "IPF.Imap";
        }

        switch (folderClass)
        {
            // Unlike at root level, the dictionary entry is written unconditionally, so a later
            // folder with the same lower-cased name replaces an earlier one. The record is added
            // regardless of ProcessCalendar; only CollectCalendarItems checks that switch. The
            // journal, notes and contact cases below behave the same way.
            case "IPF.Appointment":
            {
                logger.Debug("FOLDER -> {0}={1}", folder.DisplayName.ToLower(), folder.FolderId.Id);
                GetCalendarFolders()[folder.DisplayName.ToLower()] = folder.FolderId;
                FolderInfo info = new FolderInfo();
                info.SetFolderId(folder.FolderId);
                info.SetFolderType(BasicFolderType.CalendarSub);
                info.SetFolderName(folder.DisplayName);
                folders.Add(info);
                if (collectContent)
                {
                    CollectCalendarItems(folder);
                }

                return;
            }

            case "IPF.Journal":
            {
                logger.Debug("FOLDER -> {0}={1}", folder.DisplayName.ToLower(), folder.FolderId.Id);
                GetTaskFolders()[folder.DisplayName.ToLower()] = folder.FolderId;
                FolderInfo info = new FolderInfo();
                info.SetFolderId(folder.FolderId);
                info.SetFolderType(BasicFolderType.JournalSub);
                info.SetFolderName(folder.DisplayName);
                folders.Add(info);
                if (collectContent)
                {
                    CollectTaskItems(folder);
                }

                return;
            }

            case "IPF.Note.OutlookHomepage":
            {
                logger.Debug("FOLDER -> {0}={1}", folder.DisplayName.ToLower(), folder.FolderId.Id);
                GetNoteFolders()[folder.DisplayName.ToLower()] = folder.FolderId;
                FolderInfo info = new FolderInfo();
                info.SetFolderId(folder.FolderId);
                info.SetFolderType(BasicFolderType.NotesSub);
                info.SetFolderName(folder.DisplayName);
                folders.Add(info);
                if (collectContent)
                {
                    CollectNoteItems(folder);
                }

                return;
            }

            case "IPF.Contact":
            {
                logger.Debug("FOLDER -> {0}={1}", folder.DisplayName.ToLower(), folder.FolderId.Id);
                GetContactFolders()[folder.DisplayName.ToLower()] = folder.FolderId;
                FolderInfo info = new FolderInfo();
                info.SetFolderId(folder.FolderId);
                info.SetFolderType(BasicFolderType.ContactsSub);
                info.SetFolderName(folder.DisplayName);
                folders.Add(info);
                if (collectContent)
                {
                    CollectContacts(folder, collectContent);
                }

                return;
            }

            case "IPF.Imap":
            case "IPF.Note":
            case "IPF.Task.OutlookHomepage":
            case "IPF.Contact.OutlookHomepage":
            case "IPF.StickyNote":
            {
                // With content the path is the parent path, a separator and the lower-cased name,
                // as in "mailFolderRoot\projects". In a structure-only walk directly below a
                // standard root, it is the bare display name "Projects". Deeper, or below other
                // roots, it becomes "Projects\Alpha".
                string folderPath = string.Empty;
                if (collectContent)
                {
                    folderPath = (parentPath + "\\") + folder.DisplayName.ToLower();
                }
                else if (omitParentPath)
                {
                    folderPath = folder.DisplayName;
                }
                else
                {
                    folderPath = (parentPath + "\\") + folder.DisplayName;
                }

                logger.Debug("FOLDER -> {0}={1}", folderPath, folder.FolderId.Id);
                string pathKey = folderPath.ToLowerInvariant();
                // A new path key is added. When it begins with one of the four aliases, it is
                // added a second time with the alias replaced by that standard folder's
                // lower-cased display name. For example, "mailfolderroot\projects" is also stored
                // as "inbox\projects" when the inbox is named "Inbox". A path below
                // "recoverableitemsroot" is copied under the drafts name.
                if (collectContent && !GetFolderPaths().ContainsKey(pathKey))
                {
                    GetFolderPaths().Add(pathKey, folder.FolderId);
                    if (pathKey.StartsWith("mailfolderroot\\"))
                    {
                        pathKey = GetInboxName().ToLowerInvariant() + pathKey.Substring("mailfolderroot".Length);
                        GetFolderPaths().Add(pathKey, folder.FolderId);
                    }
                    else if (pathKey.StartsWith("rootrssfeeds\\"))
                    {
                        pathKey = GetSentItemsName().ToLowerInvariant() + pathKey.Substring("rootrssfeeds".Length);
                        GetFolderPaths().Add(pathKey, folder.FolderId);
                    }
                    else if (pathKey.StartsWith("recoverableitemsroot\\"))
                    {
                        pathKey = GetDraftsName().ToLowerInvariant() + pathKey.Substring("recoverableitemsroot".Length);
                        GetFolderPaths().Add(pathKey, folder.FolderId);
                    }
                    else if (pathKey.StartsWith("root\\"))
                    {
                        pathKey = GetDeletedItemsName().ToLowerInvariant() + pathKey.Substring("root".Length);
                        GetFolderPaths().Add(pathKey, folder.FolderId);
                    }
                }

                switch (parentType)
                {
                    case BasicFolderType.Custom:
                    case BasicFolderType.CustomTodo:
                        folderType = BasicFolderType.CustomTodo;
                        break;
                    case BasicFolderType.Mail:
                    case BasicFolderType.MailTodo:
                        folderType = BasicFolderType.MailTodo;
                        break;
                    case BasicFolderType.Todo:
                        folderType = BasicFolderType.Todo;
                        break;
                    case BasicFolderType.CustomRoot:
                    case BasicFolderType.Root:
                        folderType = BasicFolderType.Root;
                        break;
                }

                // The record name is the full path, and messages are keyed with that path as the
                // public-folder suffix. The recursion passes omitParentPath false, so every deeper
                // level carries the full path.
                FolderInfo info = new FolderInfo();
                info.SetFolderId(folder.FolderId);
                info.SetFolderType(folderType);
                info.SetFolderName(folderPath);
                folders.Add(info);
                if (collectContent)
                {
                    CollectMailMessages(folder, folderPath);
                }

                if (folder.ChildFolderCount <= 0)
                {
                    return;
                }

                logger.Debug($"{folder.DisplayName.ToLower()} iterate through {folder.ChildFolderCount} folders");
                ProcessSubFolders(folder.FolderId, folderPath, folderType, collectContent, false);
                return;
            }

            default:
                return;
        }
    }
  
    /// <summary>
    /// Returns the records whose type is in folderTypes and whose name is in folderNames, compared
    /// exactly and in discovery order.
    /// </summary>
    public List<FolderInfo> SelectFolderRecords(List<string> folderNames, List<BasicFolderType> folderTypes)
    {
        List<string> matchedNames = (from info in folders where folderTypes.Contains(info.GetFolderType()) && folderNames.Contains(info.GetFolderName()) select info.GetFolderName())
            .ToList<string>();
        // The check compares counts, so it also throws when two records share a requested name and
        // type. Before throwing, the resolved names are removed from the caller's list, so the
        // message and the list left to the caller hold only the unresolved names.
        if (folderNames.Count != matchedNames.Count)
        {
            folderNames.RemoveAll((string name) => matchedNames.Contains(name));
            throw new Exception("Mailfolder name could not be resolved: " +
                                StringUtil.GetListString<string>(folderNames));
        }

        return (from info in folders where folderTypes.Contains(info.GetFolderType()) && folderNames.Contains(info.GetFolderName()) select info).ToList<FolderInfo>();
    }
   
    /// <summary>
    /// In public-folder mode, messages are collected even from folders that report no items;
    /// elsewhere an empty folder is skipped. The key is the second property's value, or the third's
    /// when present, and folderPath is appended only in public-folder mode.
    /// </summary>
    private void CollectMailMessages(Folder folder, string folderPath)
    {
        if (userConfiguration.ProcessMail && (GetCurrentFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0))
        {
            logger.Debug("COLLECTING MAIL CONTACTS FROM MSGFOLDERROOT");
            CollectItems<Message>(folder, new ExtendedPropertyPath[]
            {
                MapiPropertyTag.PR_MESSAGE_CLASS,
                MapiPropertyTag.PR_INTERNET_MESSAGE_ID,
                InternetMessageIdProperty
            }, "IPM.Note", GetMailMessages(), folderPath, false);
        }
    }
   
    /// <summary>
    /// Contacts and distribution lists are loaded as objects from the same folder in two passes,
    /// each with its own class filter and key property. The empty suffix means their keys never
    /// carry a path.
    /// </summary>
    private void CollectContacts(Folder folder, bool collectContent)
    {
        if (!userConfiguration.ProcessContacts)
        {
            return;
        }

        if (GetCurrentFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0)
        {
            logger.Debug("COLLECTING CONTACTS AND DL FROM CONTACTS");
            CollectItems<Contact>(folder, new ExtendedPropertyPath[]
            {
                MapiPropertyTag.PR_MESSAGE_CLASS,
                ContactClassProperty
            }, "IPM.Contact", GetContactItems(), string.Empty, true);
            CollectItems<DistributionList>(folder, new ExtendedPropertyPath[]
            {
                MapiPropertyTag.PR_MESSAGE_CLASS,
                DistributionListClassProperty
            }, "IPM.DistList", GetDistributionListItems(), string.Empty, true);
        }
    }

    /// <summary>
    /// The calendar, task and note collections all use Appointment as the type argument. T only
    /// steers CollectItem's loading branch, which these calls do not use, so each stores item id
    /// strings keyed by its class property's value.
    /// </summary>
    private void CollectCalendarItems(Folder folder)
    {
        if (userConfiguration.ProcessCalendar && (GetCurrentFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0))
        {
            logger.Debug("COLLECTING CALENDAR EVENTS");
            CollectItems<Appointment>(folder, new ExtendedPropertyPath[]
            {
                MapiPropertyTag.PR_MESSAGE_CLASS,
                AppointmentClassProperty
            }, "IPM.Appointment", GetCalendarItems(), string.Empty, false);
            logger.Debug($"NumberOfCalEvents Returned: {GetCalendarItems().Keys.Count}");
        }
    }

    private void CollectTaskItems(Folder folder)
    {
        if (userConfiguration.ProcessTasks && (GetCurrentFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0))
        {
            logger.Debug("COLLECTING TASK FROM TASK FOLDER");
            CollectItems<Appointment>(folder, new ExtendedPropertyPath[]
            {
                MapiPropertyTag.PR_MESSAGE_CLASS,
                TaskClassProperty
            }, "IPM.Task", GetTaskItems(), string.Empty, false);
            logger.Debug($"Number of Tasks Returned: {GetTaskItems().Keys.Count}");
        }
    }

    private void CollectNoteItems(Folder folder)
    {
        if (userConfiguration.ProcessNotes && (GetCurrentFolder() == StandardFolder.PublicFoldersRoot || folder.TotalCount > 0))
        {
            logger.Debug("Get all Notes from Notes folder");
            CollectItems<Appointment>(folder, new ExtendedPropertyPath[]
            {
                MapiPropertyTag.PR_MESSAGE_CLASS,
                NoteClassProperty
            }, "IPM.StickyNote", GetNoteItems(), string.Empty, false);
            logger.Debug($"Number of Notes Returned: {GetNoteItems().Keys.Count}");
        }
    }
   
    /// <summary>
    /// The Exists restriction on the second property makes the server return only items that carry
    /// the key. Each page of up to 1000 items goes through CollectItem until
    /// IncludesLastItemInRange is true.
    /// </summary>
    private void CollectItems<T>(Folder folder, ExtendedPropertyPath[] properties, string messageClass, Hashtable target, string keySuffix, bool loadItems)
    {
        logger.Debug($"GetAllUsersFromFolderForType {typeof(T)} with IPM: {messageClass}");
        PageView firstPage = new IndexedPageView
        {
            MaxEntriesReturned = 1000
        };
        FindItemResponse response;
        PageView pageView = firstPage;
        logger.Debug("GetContactsFromFolder");
        response = exchangeService.FindItem(folder.FolderId, new List<PropertyPath>(properties), new Exists(properties[1]), pageView);
        logger.Debug($"COUNT: {response.Items.Count}");
        int i, j;
        for (i = 0; i < response.Items.Count; i++)
        {
            Item item = response.Items[i];
            CollectItem<T>(folder, properties, messageClass, target, loadItems, keySuffix, item);
        }

        while (!response.IncludesLastItemInRange)
        {
            pageView = new IndexedPageView(response.IndexedPagingOffset)
            {
                MaxEntriesReturned = 1000
            };
            logger.Debug("findiemresponse incomplete, next loop:");
            response = exchangeService.FindItem(folder.FolderId, new List<PropertyPath>(properties), new Exists(properties[1]), pageView);
            logger.Debug($"Number of users: {response.Items.Count}");
            for (j = 0; j < response.Items.Count; j++)
            {
                Item item = response.Items[j];
                CollectItem<T>(folder, properties, messageClass, target, loadItems, keySuffix, item);
            }
        }
    }
   
    /// <summary>
    /// Adds one found item to the target hashtable if its class matches. Hashtable assignment
    /// overwrites, so when two items share a key the last one seen stays, across folders too.
    /// </summary>
    private void CollectItem<T>(Folder folder, ExtendedPropertyPath[] properties, string messageClass, Hashtable target, bool loadItems, string keySuffix, Item item)
    {
        // Items returning fewer than two extended properties are skipped. A mail item without the
        // third property still passes with two.
        if (item != null && item.ExtendedProperties != null && item.ExtendedProperties.Count >= 2)
        {
            ExtendedProperty classProperty = item.ExtendedProperties[properties[0]];
            ExtendedProperty keyProperty = item.ExtendedProperties[properties[1]];
            ExtendedProperty alternateKeyProperty = null;
            if (properties.Length > 2)
            {
                alternateKeyProperty = item.ExtendedProperties[properties[2]];
            }

            // The class must equal messageClass or continue it after a ";". "IPM.Note" and
            // "IPM.Note;x" match, but "IPM.Note.SMIME" does not, because it does not start with
            // "IPM.Note;".
            if (classProperty != null && classProperty.Value != null && (classProperty.Value.Equals(messageClass) || classProperty.Value.StartsWith(messageClass + ";")) &&
                keyProperty != null && keyProperty.Value != null)
            {
                // Only CollectContacts passes loadItems true: Contact loads the full contact, and
                // DistributionList loads it as a generic Item. Any other type argument would store
                // nothing.
                if (loadItems)
                {
                    if (typeof(T) == typeof(Contact))
                    {
                        target[keyProperty.Value] = exchangeService.GetContact(item.ItemId);
                        return;
                    }

                    if (typeof(T) == typeof(DistributionList))
                    {
                        target[keyProperty.Value] = exchangeService.GetItem<Item>(item.ItemId);
                        return;
                    }

                    return;
                }

                // In public-folder mode without an alternate key, the suffix separates equal keys
                // from different folders. Key "K" in folder "projects\alpha" becomes
                // "Kprojects\alpha". In a mailbox the raw key is kept.
                string key = keyProperty.Value;
                if (alternateKeyProperty != null && alternateKeyProperty.Value != null)
                {
                    key = alternateKeyProperty.Value;
                }
                else if (GetCurrentFolder() == StandardFolder.PublicFoldersRoot)
                {
                    key += keySuffix;
                }

                target[key] = item.ItemId.Id;
                return;
            }

            logger.Debug("No Extended Proerties found, searching with next found IPM Item");
            return;
        }

        logger.Debug("Count of ExtendedProperties is not 2(MESSAGE_CLASS, PR_ASSOCIATED_SHARING_PROVIDER))");
    }
}
