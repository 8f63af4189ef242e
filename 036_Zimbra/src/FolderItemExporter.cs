/*
 * Exports the items of one Zimbra folder (mail, appointments, tasks, or contacts and contact
 * groups) for one user. Each Export method first skips folders the user doesn't own unless the
 * configuration allows incoming folders of that kind. It then pages through the folder's items
 * with GetItems and hands each item to a type-specific exporter. That exporter passes through
 * SaveItem, which runs Initialize, Prepare and Execute in that order and records the result and
 * statistics. One ZimbraService and one ZimbraRestClient, built on the same token, serve every
 * item in the folder.
 */
namespace mireza.Migration.Zimbra;

using System;
using System.Collections.Generic;
using System.Linq;

using Independentsoft.Exchange;

using NLog;

using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Zimbra;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;

sealed class FolderItemExporter : ItemExporterBase
{
    /// <summary>
    /// The token is built from the export account name, while _userId holds the import name.
    /// Message ids and statistics use the import name; Zimbra calls use the export account.
    /// </summary>
    public FolderItemExporter(Configuration configuration, ZimbraFolder folder, ZimbraUser user, UserConfiguration userConfig
        , ref HybridSet<String> addressBookIndex, IImportMonitor importMonitor, IFailedItemManager iFailedItemManager)
        : base(configuration)
    {
        _folder = folder;
        _user = user;
        _userConfig = userConfig;
        _addressBookIndex = addressBookIndex;

        _userId = userConfig.ImportName;

        _importMonitor = importMonitor;

        ZimbraToken token = new ZimbraToken(configuration, _userConfig.ExportName);
        _zService = new ZimbraService(token, _configuration);
        _client = new ZimbraRestClient(token, _configuration);
        _failedItemManager = iFailedItemManager;
    }
    
    readonly ZimbraFolder _folder;
    readonly UserConfiguration _userConfig;

    /// <summary>
    /// Shared with every contact exporter and with ContinueMigration, so all folders exported with
    /// this set see the same record of addresses already seen.
    /// </summary>
    private readonly HybridSet<String> _addressBookIndex;
    
    private readonly static Logger Logger = LogManager.GetLogger("mireza.Migration.Zimbra.MigrationThread");
    
    private readonly IImportMonitor _importMonitor;

    private readonly ZimbraService _zService;

    private readonly ZimbraRestClient _client;

    private readonly ZimbraUser _user;

    readonly IFailedItemManager _failedItemManager;

    #region Public Interface

    public ZimbraRestClient GetRestClient()
    {
        return _client;
    }

    public void ExportMail(UserStatistics statistics)
    {
        // If it isn't an incoming mail folder then just return
        if (!_configuration.ZimbraIncomingMailFolders && !_folder.IsOwnedBy(_userConfig.ExportName))
        {
            Logger.Debug("Email folder {0} isn't owned by the current user.", _folder.Name);
            return;
        }

        // Get the list of items, parse them and save the them
        bool moreItems = true;
        int offset = 0;
        while (moreItems)
        {
            // The start date is moved back one day to widen the search range. The search string
            // is closed with a quote, parenthesis and brace after the end date, like the other
            // queries.
            string query = "{search(folder:\"" + _folder.FolderId + "\" date:\""
                + _configuration.EmailFromDate.AddDays(-1).ToZimbraDateString() + "\" until:\"" + _configuration.EmailToDate.AddDays(1).ToZimbraDateString() + "\")}";
            // GetItems sets moreItems through the ref argument. The loop ends only when it becomes
            // false, and offset advances by 25 on each pass.
            var items = _folder.GetItems(_zService, offset, 0L, 0L, query, ref moreItems);
            foreach (var item in items)
            {
                IItemExportTask itemExporter = new MailMessageItem(_configuration, item, _userConfig, _folder, GetRestClient(), _failedItemManager);
                SaveItem(statistics, itemExporter, item);
            }
            offset += 25;
        }
    }

    public void ExportAppointments(UserStatistics statistics)
    {
        // If it isn't an incoming appointment folder then just return
        if (!_configuration.ZimbraIncomingAppointmentFolders && !_folder.IsOwnedBy(_userConfig.ExportName))
        {
            Logger.Debug("Appointment folder '{0}' isn't owned by the current user.", _folder.Name);
            return;
        }

        Logger.Debug("Exporting Appointment folder '{0}'", _folder.Name);
        // The main Calendar folder is saved under the fixed main calendar name, and any other
        // folder under its own name. The folder is saved before its items.
        SaveCalendarFolder(_folder.FolderType.Equals(BasicFolderType.Calendar)

                ? InternalCalendar.MAIN_CALENDAR

                : _folder.Name, 
            _folder.Acls);

        // Get the list of items, parse them and save the them
        bool moreItems = true;
        int offset = 0;
        while (moreItems)
        {
            int index;
            foreach (var item in _folder.GetItems(_zService, offset, DateTimeUtility.MillisecondsSinceEpoch(_configuration.AppointmentsFromDate), DateTimeUtility.MillisecondsSinceEpoch(_configuration.AppointmentsToDate), 
                string.Format("{{search(folder:\"{0}\" date:\"{1}\" until:\"{2}\")}}", _folder.FolderId, _configuration.AppointmentsFromDate.AddDays(-1).ToZimbraDateString(), _configuration.AppointmentsToDate.AddDays(1).ToZimbraDateString()), ref moreItems))
            {
                var itemExporter = new AppointmentItem(_configuration, item, _user, _userConfig, _folder, GetRestClient(), 0);
                // SaveItem returns null when an item is skipped, fails, or is already processed.
                // Only in that case is the item checked for a recurrence conflict.
                if (SaveItem(statistics, itemExporter, item) == null)
                {
                    if (itemExporter.IsRecurrenceConflict())
                    {
                        // Child items get indices 1, 2, 3 and so on, while the parent used 0. For
                        // example, a conflict with three children exports them as indices 1, 2 and
                        // 3.
                        index = 1;
                        foreach (var childItem in itemExporter.GetItems())
                        {
                            itemExporter = new AppointmentItem(_configuration, childItem, _user, _userConfig, _folder, GetRestClient(), index);
                            SaveItem(statistics, itemExporter, childItem);
                            index++;
                        }
                    }
                }
            }
            offset += 25;
        }
    }

    public void ExportTasks(UserStatistics statistics)
    {
        // If it isn't an incoming task folder then just return
        if (!_configuration.ZimbraIncomingTaskFolders && !_folder.IsOwnedBy(_userConfig.ExportName))
        {
            Logger.Debug("Task folder {0} isn't owned by the current user.", _folder.Name);
            return;
        }

        // Get the list of items, parse them and save the them
        bool moreItems = true;
        int offset = 0;
        while (moreItems)
        {
            // The time range and search dates come from the appointment settings, as in
            // ExportAppointments.
            foreach (var item in _folder.GetItems(_zService, offset, DateTimeUtility.MillisecondsSinceEpoch(_configuration.AppointmentsFromDate), DateTimeUtility.MillisecondsSinceEpoch(_configuration.AppointmentsToDate),
                string.Format("{{search(folder:\"{0}\" date:\"{1}\" until:\"{2}\")}}", _folder.FolderId, _configuration.AppointmentsFromDate.AddDays(-1).ToZimbraDateString(), _configuration.AppointmentsToDate.AddDays(1).ToZimbraDateString()), ref moreItems))
            {
                IItemExportTask itemExporter = new TaskItemExporter(_configuration, item, _userConfig, _folder, GetRestClient());
                SaveItem(statistics, itemExporter, item);
            }
            offset += 25;
        }
    }

    public void ExportContacts(UserStatistics statistics, bool saveContacts)
    {
        // This flag picks what one call exports. When it is true, only Contact items are exported
        // and a group can be created. When it is false, only Group items are exported and no group
        // is created or filled.
        bool saveCardInfo = saveContacts;

        // If it isn't an incoming contact folder then just return
        if (!_configuration.ZimbraIncomingContactFolders && !_folder.IsOwnedBy(_userConfig.ExportName))
        {
            Logger.Debug("Contact folder {0} isn't owned by the current user.", _folder.Name);
            return;
        }

        // This is the root folder in Zimbra but the main contact folder is named Contacts in the XML.
        string addressBookName = _folder.FolderType.Equals(BasicFolderType.Root) ? "Contacts" : _folder.Name;
        // Tie only one address to a user account name.
        SaveAddressBook(_configuration, _userId, addressBookName);

        #region Create contact group
        // This stays null for the root folder or when groups are disabled. The member-add step
        // below checks the same conditions, so it only runs when the group was created here.
        InternalGroup contactGroup = null;
        if (_configuration.CreateAddressBookGroups && saveCardInfo)
        {
            // Don't export the root folder because it's in the user's address book and we don't want a group with the same name as the user
            if (!_folder.FolderType.Equals(BasicFolderType.Root))
            {
                contactGroup = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, statistics, addressBookName, _userId);
            }
        }
        #endregion

        int offset = 0;
        string groupId;
        bool moreItems = true;
        while (moreItems)
        {
            foreach (ZimbraItem item in _folder.GetItems(_zService, offset, 0L, 0L, "{search(folder:\"" + _folder.FolderId + "\")}", ref moreItems).Where(i => saveCardInfo ? i.MessageType.Equals(MessageType.Contact) : i.MessageType.Equals(MessageType.Group)))
            {
                IItemExportTask itemExporter = new ZimbraContactExporter(_configuration, item, _userConfig, _folder, GetRestClient(), _addressBookIndex);
                // A non-null result is the saved contact's message id, which becomes the group
                // member id.
                groupId = SaveItem(statistics, itemExporter, item);
                if (groupId != null && _configuration.CreateAddressBookGroups && saveCardInfo)
                {
                    // Don't export the root folder because it's in the user's address book and we don't want a group with the same name as the user
                    if (!_folder.FolderType.Equals(BasicFolderType.Root))
                    {
                        AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, contactGroup, groupId, _userId);
                    }
                }
            }

            offset += 25;
        }
    }
    #endregion

    /// <summary>
    /// Runs one item through its exporter and returns the final message id on success. It returns
    /// null when the item is skipped, when Prepare or Execute reports failure, or when an exception
    /// is caught. An item already processed returns the id without being prepared or executed.
    /// </summary>
    private string SaveItem(UserStatistics statistics, IItemExportTask exporter, ZimbraItem item)
    {
        // Checked before each item, so a stop request ends the current folder's paging loop by
        // throwing out of the Export method.
        if(mireza.Migration.Core.Controller.Stop)
        {
            throw new ZimbraExporterException("Migration stopped.");
        }

        // The id joins the Zimbra item id and the import user name. For example, item 257 for
        // user1 gives "257-user1".
        string messageId = item.Id + "-" + _userId;
        ItemResultExport iResult = GetItemResultExport(_configuration, messageId, _userId, item.MessageType);

        try
        {
            // parse and create iCalendar, iCalendar Todo or VCard
            exporter.Initialize(_zService, messageId);

            // The result record is updated to the exporter's id, so the saved result and
            // failed-item entry use the id after Initialize.
            messageId = exporter.MessageId; // message Id can change with some item types
            iResult.Id = messageId;
            iResult.FailedItem = this._failedItemManager.CreateFailedItemRetry(this._configuration, this._userId, messageId, MessageType.Mail, ZimbraFailedItemHelper.CreateMailId(item.Id), _userConfig.ExportName);

            // Check to skip item
            if (!ContinueMigration(_configuration, messageId, _addressBookIndex, item.MessageType, statistics, _userId))
            {
                return null;
            }

            bool allSaved = true;
            // Accepts returns true when the item has already been processed. In that case nothing
            // is prepared or executed, but the result is still saved with code 201 and counted as
            // a success.
            if (!exporter.Accepts(_userId))
            {
                Logger.Debug("SaveItem(): Saving item {0}", _messageId);
                if (exporter.Prepare(statistics))
                {
                    iResult.Details = exporter.GetDescription();
                    if (!exporter.Execute(statistics, true, null))
                    {
                        allSaved = false;
                    }
                }
                else
                {
                    allSaved = false;
                }
            }
            else
            {
                iResult.Code = 201;
                iResult.Reason = "Already in search database.";
            }

            // When Prepare or Execute reports failure, neither success nor failure statistics
            // change and no result is saved here.
            if (allSaved)
            {
                iResult.Save(true, true);

                SetStatistics(statistics, item, true);

                _importMonitor?.CheckImport(messageId, exporter.OriginalSize, statistics, item.MessageType, null);

                return messageId;
            }
        }
        catch (ImportThreadException)
        {
            // Rethrown so the thread-level handler sees it instead of it being counted as an item
            // failure.
            throw;
        }
        catch (Exception e)
        {
            // Any other exception counts as a failure for the item's type and is recorded through
            // SaveItemError, and the method returns null.
            SetStatistics(statistics, item, false);
            SaveItemError(iResult, messageId, item.MessageType, e, null);
        }

        return null;
    }

    private static void SetStatistics(UserStatistics statistics, ZimbraItem item, bool success)
    {
        // Message types without a case leave the statistics unchanged.
        switch (item.MessageType)
        {
            case MessageType.Mail:
                if (success) { statistics.EmailExportSuccess++; } else { statistics.EmailExportFailure++; }
                break;

            case MessageType.Appointment:
                if (success) { statistics.AppointmentExportSuccess++; } else { statistics.AppointmentExportFailure++; }
                break;

            case MessageType.Contact:
                if (success) { statistics.ContactExportSuccess++; } else { statistics.ContactExportFailure++; }
                break;

            case MessageType.Group:
                if (success) { statistics.GroupExportSuccess++; } else { statistics.GroupExportFailure++; }
                break;

            case MessageType.Task:
                if (success) { statistics.TaskExportSuccess++; } else { statistics.TaskExportFailure++; }
                break;
        }
    }

    private IEnumerable<ZimbraItem> RetrieveFolder(int offset, long rangeStart, long rangeEnd, string query, ref bool moreItems)
    {
        try
        {
            Logger.Debug("Attempting to retrieve Folder '{0}'.", _folderName);

            string folderInfo;

            // A range query is used only when both bounds are non-zero. Mail and contacts pass 0
            // for both, so they take the plain list request.
            if (rangeStart != 0 && rangeEnd != 0)
            {
                folderInfo = _zService.GetItemListRange(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), rangeStart, rangeEnd, offset, ZimbraFolder.GetFolderItemType(_folder.FolderType), query);
            }
            else
            {
                folderInfo = _zService.GetItemList(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), offset, ZimbraFolder.GetFolderItemType(_folder.FolderType), query);
            }

            return _folder.ParseFolderInfo(_zService, folderInfo, ZimbraFolder.GetFolderItemName(_folder.FolderType), ref moreItems);
        }
        catch (Exception ex)
        {
            string error = string.Format("SearchFolder(): Error parsing folder {0}", ex.Message);
            Logger.Warn(ex, error);
            // Parse or request errors are logged and rethrown as a ZimbraExporterException
            // carrying the message text.
            throw new ZimbraExporterException(error);
        }
    }

    private void SaveCalendarFolder(string displayName, IEnumerable<ZimbraAcl> Acls)
    {
        Logger.Debug("Saving calendar folder '{0}'", displayName);

        InternalCalendar calendar = new InternalCalendar(_configuration, _userId);

        calendar.UserId = _userId;
        // A new GUID is assigned on every call, so exporting the same folder twice creates two
        // calendar ids.
        calendar.Id = Guid.NewGuid().ToString();
        calendar.Name = displayName;

        foreach (ZimbraAcl acl in Acls)
        {
            var support = new SharedUser
            {
                EmailAddress = acl.UserId,
                SecurityMask = acl.Permission
            };
            Logger.Debug("Adding Support for {0}", support);
            // Only ACL entries whose permission is at least the read right are shared. Lower
            // permissions are logged and dropped.
            if (acl.Permission >= InternalCalendar.RIGHTS_READ)
            {
                calendar.SharedUsers.Add(support.ToString());

            }
        }
        calendar.Save();
    }

    /// <summary>
    /// Lets callers run an exporter they built themselves through the same save, statistics and
    /// error handling as the folder loops.
    /// </summary>
    public string ExportItem(UserStatistics statistics, IItemExportTask mailExporter, ZimbraItem mail)
    {
        return SaveItem(statistics, mailExporter, mail);
    }
}
