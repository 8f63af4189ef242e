/*
 * Exports one Zimbra folder's mail, appointments, tasks or contacts by paging through search
 * results 25 at a time and handing each item to an exporter for its type. Each public export
 * method first skips folders the export user does not own, unless the configuration allows
 * incoming folders of that type. It then loops until GetItems sets more to false. ExportMessage is
 * the shared per-item path: it builds the migration id, checks whether the item was already
 * migrated, runs the exporter, saves the result and updates per-type statistics. The constructor
 * builds one token that is shared by the SOAP service and the REST client.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Zimbra;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Zimbra folder Exporter
/// </summary>
internal sealed class ZimbraFolderExporter : ItemExporterBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly ZimbraFolder _folder;
    private readonly UserConfiguration _configUser;
    /// <summary>
    /// Set of known ids shared with the caller; ExportMessage passes it to ContinueMigration, and
    /// the contact exporter receives it too.
    /// </summary>
    private readonly HybridSet<string> _ids;
    private readonly IImportMonitor _importMonitor;

    private readonly ZimbraService _service;
    private readonly ZimbraRestClient _serviceMessageExporter;
    private readonly ZimbraUser _user;

    private int _emailExportSuccessCount;

    public ZimbraFolderExporter(Configuration configuration, ZimbraFolder folder, ZimbraUser user, UserConfiguration configUser, ref HybridSet<string> ids, IImportMonitor importMonitor) : base(configuration)
    {
        _folder = folder;
        _user = user;
        _configUser = configUser;
        _ids = ids;
        _userId = configUser.ImportName;
        _importMonitor = importMonitor;
        // The token is created for the export account, so both clients below act as that user; the
        // REST client appends the token's delegate token to each request URL.
        ZimbraToken token = new ZimbraToken(configuration, _configUser.ExportName);
        _service = new ZimbraService(token, _configuration);
        _serviceMessageExporter = new ZimbraRestClient(token, _configuration);
    }

    /// <summary>
    /// Exports the mail items of the folder within the configured date range.
    /// </summary>
    /// <param name="statistics"></param>
    public void ExportEmails(UserStatistics statistics)
    {
        // Folders owned by someone else are only exported when ZimbraIncomingMailFolders is set.
        if ((!_configuration.ZimbraIncomingMailFolders) && (!_folder.IsOwnedBy(_configUser.ExportName)))
        {
            Logger.Debug("Skipping Folder, no permissions found: " + _folder.Name);
            return;
        }

        // The offset grows by 25 after each batch, and the loop ends only when GetItems sets more
        // to false through the ref argument. Passing 0, 0 as times leaves only the query's date
        // terms to bound the search.
        int zimbraOffset = 0;
        bool more = true;

        while (more)
        {
            // The window is widened by one day on each side: EmailFromDate 1 March and EmailToDate
            // 31 March give after 28 February and before 1 April.
            string query = "in: " + _folder.FolderId + " after:" + _configuration.EmailFromDate.AddDays(-1).ToZimbraDateString() + " before:" + _configuration.EmailToDate.AddDays(1).ToZimbraDateString();
            foreach (var item in _folder.GetItems(_service, zimbraOffset, 0, 0, query, ref more))
            {
                IMessageMigrator message = new ZimbraMailExporter(_configuration, item, _configUser, _folder, _serviceMessageExporter);

                ExportMessage(statistics, message, item);
            }
            zimbraOffset = zimbraOffset + 25;
        }
    }

    /// <summary>
    /// Export message bags. Used to handle multiple appointments per message.
    /// </summary>
    /// <param name="statistics"></param>
    public void ExportAppointments(UserStatistics statistics)
    {
        if ((!_configuration.ZimbraIncomingAppointmentFolders) && (!_folder.IsOwnedBy(_configUser.ExportName)))
        {
            Logger.Debug("Skipping Folder, no permissions found: " + _folder.Name);
            return;
        }

        Logger.Debug("Exporting Calendar Folder: " + _folder.Name);

        //Zimbra ACLs
        if (_folder.FolderType.Equals(BasicFolderType.Calendar))
        {
            // A folder of type Calendar maps to the main calendar name; any other calendar folder
            // keeps its own name. ACLs are saved before any item.
            ExportFolderAcls(InternalCalendar.MAIN_CALENDAR, _folder.Acls);
        }
        else
        {
            ExportFolderAcls(_folder.Name, _folder.Acls);
        }
        int zimbraOffset = 0;
        bool more = true;

        while (more)
        {
            // Unlike mail, the appointment range is passed both as millisecond epoch bounds and as
            // the same one-day-widened date query.
            foreach (var item in _folder.GetItems(_service, zimbraOffset, _configuration.AppointmentsFromDate.MillisecondsSinceEpoch(), _configuration.AppointmentsToDate.MillisecondsSinceEpoch(), "in: " + _folder.FolderId + " after:" + _configuration.AppointmentsFromDate.AddDays(-1).ToZimbraDateString() + " before:" + _configuration.AppointmentsToDate.AddDays(1).ToZimbraDateString(), ref more))
            {
                int i = 0;
                CalendarItemExporter message = new CalendarItemExporter(_configuration, item, _user, _configUser, _folder, _serviceMessageExporter, i);
                var messageId = ExportMessage(statistics, message, item);

                // ExportMessage also returns null for items already migrated, items that could not
                // be migrated and failed items. Only when the exporter also reports an unresolved
                // recurrence are its own items exported one by one.
                if (messageId == null && message.IsRecurrenceUnresolved())
                {
                    i = 1;
                    // Bag items get indexes 1, 2, 3 and so on, while the parent used 0; a bag of
                    // two items is exported with indexes 1 and 2.
                    foreach (var bagItem in message.GetItems())
                    {
                        var bagMessage = new CalendarItemExporter(_configuration, bagItem, _user, _configUser, _folder, _serviceMessageExporter, i);
                        ExportMessage(statistics, bagMessage, bagItem);
                        i++;
                    }
                }
            }
            zimbraOffset = zimbraOffset + 25;
        }
    }

    /// <summary>
    /// Exports Tasks
    /// 
    /// Zimbra doesn't support task ACLs.
    /// </summary>
    public void ExportTasks(UserStatistics statistics)
    {
        if ((!_configuration.ZimbraIncomingTaskFolders) && (!_folder.IsOwnedBy(_configUser.ExportName)))
        {
            Logger.Debug("Skipping Folder, no permissions found: " + _folder.Name);
            return;
        }

        int zimbraOffset = 0;
        bool more = true;

        while (more)
        {
            // Tasks reuse the appointment date range, and no ACLs are exported for them.
            foreach (var item in _folder.GetItems(_service, zimbraOffset, _configuration.AppointmentsFromDate.MillisecondsSinceEpoch(), _configuration.AppointmentsToDate.MillisecondsSinceEpoch(), "in: " + _folder.FolderId + " after:" + _configuration.AppointmentsFromDate.AddDays(-1).ToZimbraDateString() + " before:" + _configuration.AppointmentsToDate.AddDays(1).ToZimbraDateString(), ref more))
            {
                IMessageMigrator message = new ZimbraTaskExporter(_configuration, item, _configUser, _folder, _serviceMessageExporter);
                ExportMessage(statistics, message, item);
            }
            zimbraOffset = zimbraOffset + 25;
        }
    }

    /// <summary>
    /// Exports Contacts and Contact Lists
    /// </summary>
    /// <param name="statistics"></param>
    /// <param name="isMainContactsFolder"></param>
    public void ExportContacts(UserStatistics statistics, bool isMainContactsFolder)
    {
        // When true, only CONTACT items are exported, with optional group membership. When false,
        // only GROUP items (distribution lists) from the same folder are exported.
        bool includeContacts = isMainContactsFolder;
        if ((!_configuration.ZimbraIncomingContactFolders) && (!_folder.IsOwnedBy(_configUser.ExportName)))
        {
            Logger.Debug("Skipping Folder, no permissions found: " + _folder.Name);
            return;
        }

        // The built-in Contacts folder maps to the main address book name; other folders keep
        // their own name.
        string folderName = _folder.FolderType.Equals(BasicFolderType.Contacts) ? InternalAddressBook.MAIN_CONTACTS_FOLDER_NAME : _folder.Name;

        //Create the address book
        SaveAddressBook(_configuration, _userId, folderName);

        //Create an associated contact group (either a system group or a group folder called "user contacts")
        InternalGroup mainContactGroup = null;
        // A group is created only for non-system folders, when contacts are exported and groups
        // are enabled. Otherwise mainContactGroup stays null and no membership is added below.
        if (_configuration.CreateAddressBookGroups && includeContacts)
        {
            //Do not handle the system contact group, its handled in the AddressBoook folder.
            if (!_folder.FolderType.Equals(BasicFolderType.Contacts))
            {
                mainContactGroup = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, statistics, folderName, _userId);
            }
        }

        int zimbraOffset = 0;
        bool more = true;

        //Zimbra organises this as Contacts and Distribution Lists (DLs).
        while (more)
        {
            // The query has no date terms, so every item in the folder is paged through; the Where
            // filter runs on each fetched batch.
            foreach (ZimbraItem item in _folder.GetItems(_service, zimbraOffset, 0, 0, "in: " + _folder.FolderId, ref more).Where(c => (includeContacts ? c.MessageType.Equals(MessageType.CONTACT) : c.MessageType.Equals(MessageType.GROUP))))
            {
                //Export addressbook contact and group membership as required
                IMessageMigrator message = new ZimbraContactExporter(_configuration, item, _configUser, _folder, _serviceMessageExporter, _ids);
                var messageId = ExportMessage(statistics, message, item);

                // Only a non-null id gets group membership. That covers contacts that were saved
                // or counted as already uploaded.
                if (messageId != null)
                {
                    //Add contact and group membership as required
                    if ((_configuration.CreateAddressBookGroups && includeContacts))
                    {
                        //Do not handle the system contact group, its handled in the AddressBoook folder.
                        if (!_folder.FolderType.Equals(BasicFolderType.Contacts))
                        {
                            AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, mainContactGroup, messageId, _userId);
                        }
                    }
                }
            }
            zimbraOffset = zimbraOffset + 25;
        }
    }

    private string ExportMessage(UserStatistics statistics, IMessageMigrator message, ZimbraItem item)
    {
        // This check sits outside the try, so a stop request escapes as a plain exception and ends
        // the whole export instead of being recorded as an item error.
        if (Controller.Stop) { throw new Exception("Synchronisation stopped by user."); }

        // The initial id is the item id plus the separator plus the import user; item 257 for user
        // u gives "257", the separator, then "u". Initialize may replace it, and the replaced
        // value is what ContinueMigration and the result use.
        string messageId = item.Id + HybridSet<string>.ID_SEPERATOR + _userId;
        ItemResultExport result = GetItemResultExport(_configuration, messageId, _userId, item.MessageType);
        try
        {

            message.Initialize(_service, messageId);
            messageId = message.MessageId;
            //If the item has been sucessfully imported skip.
            if (!ContinueMigration(_configuration, messageId, _ids, item.MessageType, statistics, _userId))
            {
                // Returns before anything is saved or counted.
                return null;
            }
            result.Id = messageId;
            var export = true;

            // When ShouldSkip is true, the item is treated as already uploaded: export stays true,
            // so it is saved, counted as a success and its id is returned like a fresh export.
            if (!message.ShouldSkip(_userId))
            {
                Logger.Debug("Message Not Processed: " + _messageId);
                if (message.CanMigrate(statistics))
                {
                    result.Details = message.GetDisplayName();
                    //Zimbra stores multiple recipients as a single MimeMessage.
                    if (!message.ProcessMessage(statistics, true))
                    {
                        export = false;
                    }
                }
                else
                {
                    // When CanMigrate or ProcessMessage returns false without throwing, nothing is
                    // saved or counted and null is returned.
                    export = false;
                }
            }
            else
            {
                result.Code = (int)ItemResult.ResultCode.ALREADY_MIGRATED;
                result.Reason = ItemResult.MESSAGE_ALREAD_UPLOADED;
            }

            //If everything was already sucessfully exported.
            if (export)
            {
                result.Save(true);

                IncrementExportStatistics(statistics, item, true);
                _emailExportSuccessCount++;
                if (_importMonitor != null)
                {
                    _importMonitor.CheckImport(messageId, message.OriginalSize, statistics, item.MessageType);
                }
                return messageId;
            }
        }
        catch (ImportThreadException)
        {
            // Rethrown so that thread-level import errors stop the run instead of being logged as
            // a single item failure.
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception counts as a failure for the item's type and is saved under the
            // current messageId. That is the initial id if Initialize threw.
            IncrementExportStatistics(statistics, item, false);

            SaveItemError(result, _userId, messageId, item.MessageType, ex);
        }
        return null;
    }

    private static void IncrementExportStatistics(UserStatistics statistics, ZimbraItem item, bool status)
    {
        // Types other than these five are not counted.
        switch (item.MessageType)
        {
            case MessageType.MAIL:
                if (status) { statistics.EmailExportSuccess++; }
                else
                {
                    statistics.EmailExportFailure++;
                }
                break;
            case MessageType.CALENDAR:
                if (status) { statistics.AppointmentExportSuccess++; }
                else
                {
                    statistics.AppointmentExportFailure++;
                }
                break;
            case MessageType.CONTACT:
                if (status) { statistics.ContactExportSuccess++; }
                else
                {
                    statistics.ContactExportFailure++;
                }
                break;
            case MessageType.GROUP:
                if (status) { statistics.GroupExportSuccess++; }
                else
                {
                    statistics.GroupExportFailure++;
                }
                break;
            case MessageType.TASK:
                if (status) { statistics.TaskExportSuccess++; }
                else
                {
                    statistics.TaskExportFailure++;
                }
                break;
        }
    }

    /// <summary>
    /// Parse the folder items stored in the bag
    /// </summary>
    /// <param name="batchSize"></param>
    /// <param name="fromTime"></param>
    /// <param name="toTime"></param>
    /// <param name="query"></param>
    /// <param name="more"></param>
    /// <returns></returns>
    private IEnumerable<ZimbraItem> GetFolderItems(int batchSize, long fromTime, long toTime, string query, ref bool more)
    {
        try
        {
            Logger.Debug("Reading folder: " + _folderName);
            string folderContent;

            // Both bounds must be non-zero to use the time-bounded search; a single zero sends the
            // request through the query-only call.
            if ((fromTime != 0L) && (toTime != 0L))
                folderContent = _service.SearchItems(
                    ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress),
                    fromTime, toTime, batchSize, ZimbraFolder.GetFolderItemType(_folder.FolderType),
                    query);
            else
            {
                folderContent = _service.CreateAccount(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress),
                    batchSize, ZimbraFolder.GetFolderItemType(_folder.FolderType),
                    query);
            }
            // ParseFolderInfo sets more through the ref argument, as GetItems does for the export
            // loops.
            return _folder.ParseFolderInfo(
                _service, folderContent, ZimbraFolder.GetFolderItemName(_folder.FolderType)
            , ref more);
        }
        catch (Exception gle)
        {
            // Any failure, including a parse error, is logged with its exception and rethrown as
            // ZimbraExporterException, which carries only the message.
            var m = string.Format("Failed to get Folder Items: {0}", gle.Message);
            Logger.Warn(gle, m);
            throw new ZimbraExporterException(m);
        }
    }

    /// <summary>
    /// Maps Zimbra permissions to Calendar permissions.
    /// </summary>
    /// <param name="displayName"></param>
    /// <param name="acls"></param>
    private void ExportFolderAcls(string displayName, IEnumerable<ZimbraAcl> acls)
    {
        Logger.Debug("Exporting Zimbra ACLs: " + displayName);
        // A new GUID id is assigned on every call, so calls never reuse an id for this name.
        InternalCalendar googleCalendar = new InternalCalendar(_configuration, _userId)
        {
            UserId = _userId,
            Id = Guid.NewGuid().ToString(),
            Name = displayName
        };

        foreach (var acl in acls)
        {
            SharedUser user = new SharedUser()
            {
                EmailAddress = acl.UserId,
                SecurityMask = acl.Permission
            };

            Logger.Debug(String.Format("ACL Sidemap: '{0}'", user));

            //Google does not support "privateNoAccess" or "freeBusyOnly".
            if (acl.Permission >= InternalCalendar.RIGHTS_READ)
            {
                // Only ACLs at or above RIGHTS_READ are shared; lower permissions are logged above
                // but dropped.
                googleCalendar.SharedUsers.Add(user.ToString());
            }
        }

        // Saved even when no ACL qualifies, in which case no users are added.
        googleCalendar.Save();
    }
}
