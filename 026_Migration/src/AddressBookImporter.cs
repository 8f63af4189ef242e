/*
 * Copies a user's stored address books, contacts, contact groups and group memberships from the
 * migration database into Exchange through ExchangeClient. ImportAddressBooks sets the order: the
 * contacts of every address book first, then, outside deprovisioning mode, each book's groups, and
 * last the memberships. Membership lookup only finds members already placed in ItemCache's contact
 * and distribution-list tables under their internal ids, so the membership step must run after the
 * other two. Each created item is written back into those tables, and each outcome is reported
 * through ItemResultsHelper or ItemResult. Google Apps system groups imported along the way are
 * kept in _contactGroups so the membership step can match members stored under the group's name.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;

internal sealed class AddressBookImporter
{
    protected ExchangeService ExchangeClient;
    /// <summary>
    /// Shared lookup of Exchange folders and items. The import methods both query it to skip
    /// duplicates and add every newly created item to it, keyed by the internal id.
    /// </summary>
    protected ExchangeFolderScanner ItemCache;
    private readonly string _userId;
    private readonly Configuration _configuration;
    /// <summary>
    /// Google Apps groups that carry a SystemGroup value, filled during group import and read only
    /// when members are matched. A group is added only after its create call succeeds.
    /// </summary>
    private readonly List<InternalGroup> _contactGroups = new List<InternalGroup>();
    /// <summary>
    /// Maps a few well-known folder names to localized display names. A group whose display name is
    /// one of the keys takes the members whose GroupId equals the mapped localized name. Two keys
    /// map to the same task name.
    /// </summary>
    private readonly Dictionary<string, string> _customSystemGroups = new Dictionary<string, string>
    {
        { WellKnownFolderName.Journal, ResourceLoader.GetString("uiFolderNameJournal") },
        { WellKnownFolderName.Notes, ResourceLoader.GetString("uiFolderNameNotes") },
        { WellKnownFolderName.Tasks, ResourceLoader.GetString("uiFolderNameTasks") },
        { WellKnownFolderName.TodoSearch, ResourceLoader.GetString("uiFolderNameTasks") }
    };

    public AddressBookImporter(Configuration config, ExchangeService exchangeService, string userId, ExchangeFolderScanner webHelper)
    {
        _configuration = config;
        ExchangeClient = exchangeService;
        _userId = userId;
        ItemCache = webHelper;
    }

    private static readonly Logger s_Logger = LogManager.GetLogger("ExchangeWS");

    public void ImportAddressBooks(IUserStatistics userStatistics)
    {
        s_Logger.Debug("ExchangeWS contacts");
        // Reads every address-book entry stored for this user; each entry becomes one Exchange
        // contacts folder target.
        var readTable = DbAccessFactory.Create(_configuration, typeof(InternalAddressBook), _userId, true).GetEntries(MigrationMetadataKeys.UserId, _userId);
        userStatistics.UpdateStatus(ResourceLoader.GetString("uiMigrationStatusPreloadingFolders"), MigrationState.InProgress);
        var additionalFolders = new List<InternalAddressBook>();
        // The loaded books are kept in additionalFolders so the group pass can walk the same books
        // without reading the database again.
        foreach(var entry in readTable)
        {
            var addressBook = new InternalAddressBook(_configuration, _userId);
            addressBook.Load(entry.Id);
            additionalFolders.Add(addressBook);

            FolderId folderId;
            // In deprovisioning mode with a configured folder name, the contacts of every address
            // book go into that single folder instead of a folder named after each book.
            if(_configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.OfficeContactsFolderName))
            {
                folderId = ItemCache.GetContactsFolder(_configuration.Deprovisioning.OfficeContactsFolderName);
            }
            else
            {
                folderId = ItemCache.GetContactsFolder(addressBook.Name);
            }
            // The book's own name, not the target folder, selects which contacts are read, so the
            // per-book filtering still holds when everything lands in one folder.
            ImportContactsIntoFolder(userStatistics, addressBook.Name, folderId);
        }
        // Groups and memberships are skipped entirely in deprovisioning mode, so only contacts are
        // created there.
        if(!_configuration.IsDeprovisioningMode)
        {
            //Import contact groups (not possible in deprovisioning)
            userStatistics.UpdateStatus(ResourceLoader.GetString("uiMigrationStatusPreloadingContactGroups"), MigrationState.InProgress);
            s_Logger.Debug("ExchangeWS contact groups");
            foreach(var folder in additionalFolders)
            {
                // Group folders are always looked up by the book's own name, even though contacts
                // may have gone to the deprovisioning folder.
                var folderId = ItemCache.GetContactsFolder(folder.Name);
                ImportContactGroupsIntoFolder(userStatistics, folder.Name, folderId);
            }

            userStatistics.UpdateStatus(ResourceLoader.GetString("uiMigrationStatusPreloadingContactGroupMembers"), MigrationState.InProgress);
            s_Logger.Debug("ExchangeWS contact group memberships");
            {
                // Membership rows are loaded for the whole user at once and then split per group
                // inside ImportContactGroupMemberships.
                var groupMembers = GetContactGroupMembers();
                ImportContactGroupMemberships(userStatistics, groupMembers);
            }
        }
    }

    /// <summary>
    /// Imports all contacts of one address book. A contact that fails to import is recorded as a
    /// 500 result and the loop continues. An entry that cannot be loaded throws, and the catch
    /// turns it into an ExchangeWSImporterException that stops the book and propagates out of
    /// ImportAddressBooks.
    /// </summary>
    private void ImportContactsIntoFolder(IUserStatistics userStatistics, string folderName, FolderId folderId)
    {
        try
        {
            var contactDatabase = DbAccessFactory.Create(_configuration, typeof(InternalContact), _userId, true);
            var dictionary = GetDictionaryForFolderName(folderName);
            // The filter matches the user id and the ContactFolderId metadata against the folder
            // name passed in.
            var readTable = contactDatabase.GetEntries(dictionary, false);
            foreach(var entry in readTable)
            {
                var lContact = new InternalContact(_configuration, _userId);
                if(lContact.Load(entry.Id))
                {
                    ImportContactIntoFolder(lContact, userStatistics, contactDatabase, folderId);
                }
                else
                {
                    throw new ExchangeWSImporterException("Can't read table entry: " + entry.Id);
                }
            }
        }
        catch(Exception ex)
        {
            s_Logger.Error(ex, "ImportContactsIntoFolder: {0}", ex.Message);
            throw new ExchangeWSImporterException("ImportContactsIntoFolder: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Creates one contact in Exchange and records the result. Every exception is caught here and
    /// reported as a 500 result for that contact, so the caller's loop never sees it.
    /// </summary>
    private void ImportContactIntoFolder(InternalContact internalContact, IUserStatistics userStatistics, IDbAccess contactDatabase, FolderId folderId)
    {
        try
        {
            // The contact counts as present when the cache holds either its internal id or its
            // metadata id. It is then reported with status 201 and is not created again.
            if(ItemCache.ContainsContact(internalContact.Id) || ItemCache.ContainsContact(internalContact.GetMetadataId()))
            {
                ItemResultsHelper.ProcessResults(_configuration, contactDatabase, userStatistics, new BatchResult[]
                {
                    new BatchResult(internalContact.Id, 201, "Contact already exists!", null)
                }, MessageType.Contact, new ImportMessageBase[]
                {
                    new ImportMessageBase(internalContact.Id, -1)
                }, _userId);
                return;
            }
            var exchangeContact = ContactImportMessage.ConvertFromInternal(_configuration, internalContact);
            var itemId = ExchangeClient.CreateItem(exchangeContact.GetContact(), folderId, 0);
            // Re-reading the created contact and storing it under the internal id is what lets
            // GetExchangeMembersForContactGroup resolve member ids to Exchange items later.
            ItemCache.GetContactTable()[internalContact.Id] = ExchangeClient.GetContact(itemId, 0);
            ItemResultsHelper.ProcessResults(_configuration, contactDatabase, userStatistics, new BatchResult[]
            {
                new BatchResult(internalContact.Id, (int)HttpStatusCode.OK, "OK")
            }, MessageType.Contact, new IImportMessage[]
            {
                exchangeContact
            }, _userId);
        }
        catch(Exception exception)
        {
            ItemResultsHelper.ProcessResults(_configuration, contactDatabase, userStatistics, new BatchResult[]
            {
                new BatchResult(internalContact.Id, (int)HttpStatusCode.InternalServerError, exception.Message)
            }, MessageType.Contact, _userId);
        }
    }

    /// <summary>
    /// Builds the database filter for one book: user id plus the folder name stored under the
    /// ContactFolderId key.
    /// </summary>
    private Dictionary<string, object> GetDictionaryForFolderName(string folderId)
    {
        return new Dictionary<string, object>
        {
            { MigrationMetadataKeys.UserId, _userId },
            { MigrationMetadataKeys.ContactFolderId, folderId }
        };
    }

    /// <summary>
    /// Same flow as ImportContactsIntoFolder, but for groups. An unloadable entry raises
    /// DatabaseException, which the catch wraps in ExchangeWSImporterException and rethrows.
    /// </summary>
    private void ImportContactGroupsIntoFolder(IUserStatistics userStatistics, string folderName, FolderId folderId)
    {
        try
        {
            var contactGroupDatabase = DbAccessFactory.Create(_configuration, typeof(InternalGroup), _userId, true);
            var dictionary = GetDictionaryForFolderName(folderName);
            var readTable = contactGroupDatabase.GetEntries(dictionary, false);
            foreach(var entry in readTable)
            {
                var group = new InternalGroup(_configuration, _userId);
                if(group.Load(entry.Id))
                {
                    ImportContactGroupIntoFolder(group, userStatistics, contactGroupDatabase, folderId);
                }
                else
                {
                    throw new DatabaseException("Can't read table entry: " + entry.Id);
                }
            }
        }
        catch(Exception exception)
        {
            s_Logger.Error(exception, "ImportContactGroupsIntoFolder: {0}", exception.Message);
            throw new ExchangeWSImporterException("ImportContactGroupsIntoFolder: " + exception.Message, exception);
        }
    }

    private void ImportContactGroupIntoFolder(InternalGroup group, IUserStatistics userStatistics, IDbAccess groupDatabase, FolderId folderId)
    {
        try
        {
            // A group already in the distribution-list cache, under either id, is reported with
            // status 201 and is not recreated.
            if(ItemCache.ContainsDistributionList(group.Id) || ItemCache.ContainsDistributionList(group.GetMetadataId()))
            {
                ItemResultsHelper.ProcessResults(_configuration, groupDatabase, userStatistics, new BatchResult[]
                {
                    new BatchResult(group.Id, 201, "Contact group already exists!", null)
                }, MessageType.Group, new ImportMessageBase[]
                {
                    new ImportMessageBase(group.Id, -1)
                }, _userId);
                return;
            }

            var converted = GroupImportMessage.CreateGroupMessage(_configuration, group);
            var itemId = ExchangeClient.CreateItem(converted.GetItem(), folderId, 0);
            // Caching the new distribution list under the internal group id makes it a target of
            // the membership pass and lets it be resolved when it is a member of another group.
            ItemCache.GetDistributionListTable()[group.Id] = ExchangeClient.GetDistributionList(itemId, 0);
            // check if we are importing a system group
            // then we need to add it to reapply the system group
            if(_configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration && !string.IsNullOrEmpty(group.SystemGroup))
            {
                _contactGroups.Add(group);
            }
            ItemResultsHelper.ProcessResults(_configuration, groupDatabase, userStatistics, new BatchResult[]
            {
                new BatchResult(group.Id, (int)HttpStatusCode.OK, "OK")
            }, MessageType.Group, new IImportMessage[]
            {
                converted
            }, _userId);
        }
        catch(Exception exception)
        {
            ItemResultsHelper.ProcessResults(_configuration, groupDatabase, userStatistics, new BatchResult[]
            {
                new BatchResult(group.Id, (int)HttpStatusCode.InternalServerError, exception.Message)
            }, MessageType.Group, _userId);
        }
    }

    /// <summary>
    /// Walks every distribution list in the cache, including ones that were already present, and
    /// resolves the members stored for it to cached Exchange items. Lists with at least one
    /// resolved member get a single update. A failure is logged and recorded for that group only,
    /// and the loop goes on to the next one.
    /// </summary>
    private void ImportContactGroupMemberships(IUserStatistics userStatistics, List<InternalGroupMember> groupMembers)
    {
        foreach(string contactGroupId in ItemCache.GetDistributionListTable().Keys)
        {
            var displayName = string.Empty;
            try
            {
                var contactGroup = (Item)ItemCache.GetDistributionListTable()[contactGroupId];
                displayName = contactGroup.DisplayName;
                // First the stored rows for this group are selected, then those rows are turned
                // into cached Exchange items. Rows whose member is not in the cache are left out.
                var listExchangeMembers = GetExchangeMembersForContactGroup(GetExchangeMembersForContactGroup(groupMembers, contactGroupId, displayName));
                // A group with no resolvable members is left unchanged in Exchange.
                if(listExchangeMembers.Count > 0)
                {
                    s_Logger.Debug("ExchangeWS contact group memberships, update with {0} members, GroupId={1}", ItemCache.GetDistributionListTable()[contactGroupId], displayName);
                    // Update the distribution list with the distribution members.
                    var distributionListChange = new ItemChange(contactGroup.ItemId, ContactListItemBuilder.BuildExtendedProperties(listExchangeMembers));
                    ExchangeClient.UpdateItem(distributionListChange, 0);
                }
            }
            catch(Exception exception)
            {
                s_Logger.Error(exception, "ImportContactGroupMemberships: {0} {1}", exception.Message, displayName);
                // An empty display name is reported as "No Name" so the result message still
                // identifies a group.
                ItemResult.SaveGroupImportResult(_configuration, userStatistics, null, _userId, "Can't import membership of group: " + (string.IsNullOrEmpty(displayName) ? "No Name" : displayName) + " since " + exception.Message, exception, (int)HttpStatusCode.InternalServerError);
            }
        }
    }

    /// <summary>
    /// Loads every group-member row for this user, across all groups and books. Rows are added
    /// whatever Load returns.
    /// </summary>
    private List<InternalGroupMember> GetContactGroupMembers()
    {
        var groupMemberDatabase = DbAccessFactory.Create(_configuration, typeof(InternalGroupMember), _userId, true);
        var userDic = new Dictionary<string, object>
        {
            { MigrationMetadataKeys.UserId, _userId }
        };
        var readTable = groupMemberDatabase.GetEntries(userDic, false);
        var groupMembers = new List<InternalGroupMember>();
        foreach(var entry in readTable)
        {
            var groupMember = new InternalGroupMember(_configuration, _userId);
            groupMember.Load(entry.Id);
            groupMembers.Add(groupMember);
        }
        return groupMembers;
    }

    /// <summary>
    /// Maps member rows to cached Exchange items: group members to the distribution-list table,
    /// others to the contact table. For example, rows [contact A cached, group B not cached] give a
    /// one-item list holding A.
    /// </summary>
    private List<Item> GetExchangeMembersForContactGroup(List<InternalGroupMember> groupMembers)
    {
        var exchangeMembers = new List<Item>();
        foreach(var metadata in groupMembers)
        {
            if(metadata.IsGroup)
            {
                // GroupMember is a Contact Group itself!
                if(ItemCache.ContainsDistributionList(metadata.MemberId))
                {
                    exchangeMembers.Add((Item)ItemCache.GetDistributionListTable()[metadata.MemberId]);
                }
            }
            else
            {
                // GroupMember is a Contact itself!
                if(ItemCache.ContainsContact(metadata.MemberId))
                {
                    exchangeMembers.Add((Item)ItemCache.GetContactTable()[metadata.MemberId]);
                }
            }
        }
        return exchangeMembers;
    }

    /// <summary>
    /// Selects the member rows for one group. A row matches when its GroupId equals the cached key
    /// contactGroupId. For Google Apps, the system-group checks run on every row in addition to the
    /// plain id match.
    /// </summary>
    private List<InternalGroupMember> GetExchangeMembersForContactGroup(List<InternalGroupMember> groupMembers, string contactGroupId, string displayName)
    {
        var exchangeMembers = new List<InternalGroupMember>();
        foreach(var metadata in groupMembers)
        {
            if(metadata.GroupId.Equals(contactGroupId))
            {
                exchangeMembers.Add(metadata);
            }

            if(_configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration)
            {
                //for system group apply the stored group name like
                //Buddies" is for "Frequent" "lastGroupName":"system_group:Buddies"
                var systemGroup = _contactGroups.FirstOrDefault(m => m.Name == displayName && m.Id == contactGroupId);
                if(systemGroup is not null)
                {
                    if(metadata.GroupId.Equals(systemGroup.Name))
                    {
                        s_Logger.Trace($"===> Apply SystemGroup: {metadata.MemberId} + {metadata.GroupId}");
                        exchangeMembers.Add(metadata);
                    }
                }
                else if(_customSystemGroups.ContainsKey(displayName))
                {
                    if(metadata.GroupId.Equals(_customSystemGroups[displayName]))
                    {
                        s_Logger.Trace($"===> Apply known SystemGroup: {metadata.MemberId} + {metadata.GroupId}");
                        exchangeMembers.Add(metadata);
                    }
                }
            }
        }

        return exchangeMembers;

    }
}
