/*
 * Copies a user's Exchange contacts and distribution lists into internal address books, contacts,
 * groups and group-member links. ExportContacts runs in phases over the scanner's contact folders.
 * First it ensures there is an address book (and optionally a contact group) for each folder. It
 * then stores the items matching IPM.Contact. Unless in deprovisioning mode, it then stores each
 * distribution list and finally links the members of each newly created list. The phases share id
 * sets that record what has been handled in this run, so each later phase depends on the earlier
 * ones having filled them. Each handled item gets a result record and a statistics counter update.
 */
using mireza.Common.DI;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using ExchangeService = mireza.Migration.ExchangeWS.ExchangeService;
using UserConfiguration = mireza.Migration.Core.UserConfiguration;
using MessageType = mireza.Migration.Core.MessageType;

sealed class ContactExporter : ExchangeFolderExporter
{
    /// <summary>
    /// Keys of contacts handled in this run, including keys found in migration history; member
    /// linking in phase 3 treats membership here as exported.
    /// </summary>
    private readonly HybridSet<string> allExportedContactIds = new HybridSet<string>(false);
    /// <summary>
    /// Keys of distribution lists handled in phase 2, except those skipped by history; used to
    /// recognize nested lists when linking members.
    /// </summary>
    private readonly HybridSet<string> allExportedGroupIds = new HybridSet<string>(false);
    /// <summary>
    /// Only groups newly created in this run; StoreGroupMembers links members just for these, so
    /// lists that already existed in the store get no member links from this run.
    /// </summary>
    private readonly HashSet<string> exportedGroupIds = new HashSet<string>();
    /// <summary>
    /// Per-folder contact groups keyed by Exchange folder id, filled in ExportContacts before phase
    /// 1 and read by StoreContact to add each new contact of that folder.
    /// </summary>
    private readonly Dictionary<string, InternalGroup> exportedAddressBookGroups = new Dictionary<string, InternalGroup>();
    /// <summary>
    /// Copies the collaborators into base-class fields; _userId is the user's import name and is
    /// the owner key for every entity, result and key this exporter formats.
    /// </summary>
    public ContactExporter(Configuration configuration, ExchangeService exchangeService,
        UserConfiguration u, ExchangeFolderScanner exchangeFolderScanner) : base(configuration)
    {
        this.exchangeService =exchangeService;
        _user = u;
        _userId = u.ImportName;
        exportState = exchangeFolderScanner;
    }

    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("ExchangeMigrationContactExporter");
    /// <summary>
    /// Exceptions reaching this level are logged and rethrown, so the remaining phases do not run;
    /// errors inside the store methods' try blocks are caught there instead.
    /// </summary>
    public void ExportContacts(UserStatistics statistics)
    {
        try
        {
            logger.Debug("ExportContacts");

            List<ExchangeFolder> folders = exportState.GetContactFolders();
            logger.Debug("folders.Count={0}", folders.Count);
            foreach (ExchangeFolder folder in folders)
            {
                // Address books are created for every folder before any contact is stored, because
                // each stored contact names its folder's address book.
                CreateAddressBookFolder(folder);
                // Public contact folders and folders without an id get no group; StoreContact
                // tests the same three conditions before indexing exportedAddressBookGroups, so
                // both checks must change together.
                if (_configuration.CreateAddressBookGroups && folder.FolderType != BasicFolderType.PublicContactFolder
                    && folder.FolderId != null && folder.FolderId.Id != null)
                {
                    exportedAddressBookGroups[folder.FolderId.Id] = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, statistics, folder.Name, _userId);
                }
            }
            logger.Debug("Phase 1: export conacts & groups");
            // Phase 1 must run first: phases 2 and 3 look up member contacts in
            // allExportedContactIds.
            ExportFolderItems(statistics, folders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.Contact"), StoreContact);

            if (!_configuration.IsDeprovisioningMode)
            {
                logger.Debug("Phase 2 export distlist");
                // Phase 2 records newly created groups in exportedGroupIds; phase 3 enumerates the
                // same distribution lists again and needs that set, plus all contacts, to be
                // filled before any member is linked.
                ExportFolderItems(statistics, folders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.DistList"), StoreGroup);

                logger.Debug("Phase 3 export distlist members");
                ExportFolderItems(statistics, folders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.DistList"), StoreGroupMembers);
            }

        }
        catch (Exception e)
        {
            logger.Warn(e, "Prepare ExportContacts failed;{0}", e.Message);
            throw;
        }
    }

    /// <summary>
    /// Public folders map to one name looked up from resources, so all public contact folders share
    /// one address book; the Exists check keeps reruns from saving it a second time.
    /// </summary>
    private void CreateAddressBookFolder(ExchangeFolder folder)
    {
        InternalAddressBook addressBook = new InternalAddressBook(_configuration, _userId)
        {
            Name = folder.FolderType == BasicFolderType.PublicContactFolder ? ResourceTextLookup.LookupString(-1681625442) : folder.Name
        };

        if (!addressBook.Exists())
        {
            addressBook.Save();
        }
    }
    /// <summary>
    /// Phase 1 callback: keys the contact by its Exchange item id and passes no Contact or Mailbox,
    /// so the general overload fetches the full contact itself.
    /// </summary>
    private void StoreContact(Item matchedItem, UserStatistics statistics, ExchangeFolder folder)
    {
        logger.Debug("StoreContact");
        string id = ContactImportMessage.FormatContactKey(matchedItem.ItemId.Id, _userId);
        StoreContact(matchedItem, null, null, statistics, folder, id, false);
    }
    /// <summary>
    /// Shared by phase 1, member linking and email search. Which of matchedItem, contact and
    /// mailbox are null selects how the internal contact is built. Phase 1 passes only matchedItem,
    /// so the contact is fetched. A member found as a Contact passes it as both item and contact.
    /// An orphan member passes only its mailbox. isGroupMember is handed to the converter.
    /// </summary>
    private void StoreContact(Item matchedItem, Contact contact, Mailbox mailbox, UserStatistics statistics, ExchangeFolder folder, string id, bool isGroupMember)
    {
        if (mailbox != null)
        {
            logger.Debug("StoreContact id={0} DL member mbox={1}", id, mailbox.Name);
        }
        else
        {
            logger.Debug("StoreContact id={0}", id);
        }

        // Without a key nothing can be recorded, so no result or counter is written.
        if (id == null)
        {
            logger.Warn("StoreContact no id");
            return;
        }

        // The history check comes before the in-run set; a key found in history is still added
        // to allExportedContactIds so later member lookups treat it as exported.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, id))
        {
            logger.Debug("skip already exported item={0}", id);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId,
                MessageType.Contact, true, true);
            this.allExportedContactIds.Add(id);
            return;
        }

        ItemResultExport item = new ItemResultExport(_configuration, _userId)
        {
            Id = id,
            UserId = _userId,
            DetailedType = MessageType.Contact.ToString()
        };

        // Add returns false when the key was already handled in this run, for example a contact
        // that is both in a folder and a list member; such repeats get no second result. Because
        // the key is added before the store is checked or written, it stays in the set whether the
        // steps below skip, save or throw.
        if (!this.allExportedContactIds.Add(id))
        {
            logger.Debug("skip duplicate={0}", id);
            return;
        }

        // Stays true on the skip path so that the 201 result is still saved.
        bool saved = true;
        try
        {
            // Lookup by key in the store, so contacts written by an earlier run are reported with
            // code 201 rather than written again.
            if (!ExistsContact(id, _userId))
            {
                InternalContact exportContact;
                if (contact == null && matchedItem == null)
                {
                    logger.Debug("StoreContact mailbox id={0}", id);
                    // Orphan member: only the mailbox is available to build the contact from.
                    exportContact = ContactImportMessage.CreateInternalFromMailbox(_configuration, exchangeService, mailbox, _userId, id);
                }
                else if (contact == null)
                {
                    logger.Debug("StoreContact canidate id={0}", id);
                    // Fetches the full Contact for the enumerated item before conversion.
                    contact = exchangeService.GetContact(matchedItem.ItemId, PropertySet.Standard);
                    logger.Debug("StoreContact canidate2 id={0}", id);
                    exportContact = ContactImportMessage.ConvertToInternal(_configuration, this.exchangeService, contact, _userId, isGroupMember);
                }
                else
                {
                    exportContact = ContactImportMessage.CreateInternalFromContact(_configuration, exchangeService, contact, mailbox, _userId, id, isGroupMember);
                }
                // Same naming rule as CreateAddressBookFolder, so the contact lands in the address
                // book made for its folder.
                exportContact.AddressBook = folder.FolderType == BasicFolderType.PublicContactFolder ? ResourceTextLookup.LookupString(-1681625442) : folder.Name;
                item.Details = string.Format(ResourceTextLookup.LookupString(-1681631053),exportContact.DisplayName);
                // When Save returns false, neither the result record nor the success counter is
                // written below.
                saved = exportContact.Save();
                if (_configuration.CreateAddressBookGroups && folder.FolderType != BasicFolderType.PublicContactFolder
                    && folder.FolderId != null && folder.FolderId.Id != null)
                {
                    // The indexer relies on ExportContacts having stored a group for this folder
                    // under the same condition; a missing entry throws and is counted as a failure
                    // by the catch below.
                    AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, exportedAddressBookGroups[folder.FolderId.Id], exportContact.Id, _userId);
                }

                logger.Debug("export contact:{0} hash={1}", exportContact.EmailAddress, id);

                // Counts only contacts built in this run; existing, history and repeated keys do
                // not add to it.
                pendingCount++;
            }
            else
            {
                item.Code = 201;
                item.Reason = "skip existing contact";
            }

            if (saved)
            {
                item.Save(true, true);
                statistics.ContactExportSuccess++;
            }
            
        }
        catch (Exception e)
        {
            // Any failure in fetch, conversion or save is recorded as code 500 with the exception
            // message, and the phase goes on with the next item.
            statistics.ContactExportFailure++;
            item.Code = 500;
            item.Reason = e.Message;
            item.Save(true,true);
            logger.Warn(e, "StoreContact: unexpected exception; hash={0}", id);
        }

    }
    /// <summary>
    /// Phase 2 callback with the same history, repeat and existence checks as StoreContact, but a
    /// key found in history is not added to allExportedGroupIds, so such a list is not linked as a
    /// nested member later.
    /// </summary>
    private void StoreGroup(Item matchedItem, UserStatistics statistics, ExchangeFolder folder)
    {
        logger.Debug("StoreGroup");
        string id = GroupImportMessage.FormatItemId(matchedItem.ItemId, _userId);
        logger.Debug("StoreGroup id={0}; {1}", id, matchedItem.DisplayName);
        if (id == null)
        {
            logger.Warn("StoreGroup no id");
            return;
        }

        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, id))
        {
            logger.Debug("skip already exported item={0}", id);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId,
                MessageType.Group, true, true);
            return;
        }

        ItemResultExport group = new ItemResultExport(_configuration, _userId)
        {
            Id = id,
            Details = string.Format(ResourceTextLookup.LookupString(-1681631053),matchedItem.DisplayName),
            UserId = _userId,
            DetailedType = MessageType.Group.ToString()
        };

        // Added before the fetch, so a list whose fetch or save throws still counts as handled
        // during member linking.
        if (!this.allExportedGroupIds.Add(id))
        {
            return;
        }

        bool saved = true;
        Item distributionList;
        try
        {
            // The list is fetched before the existence check, so an existing group still costs one
            // server call.
            distributionList = exchangeService.GetDistributionList(matchedItem.ItemId, PropertySet.Standard);
            if (!ExistsGroup(id, _user.ImportName))
            {
                // folder.Name goes into CreateGroup as well; for public folders the AddressBook
                // set next is replaced by the resource name.
                InternalGroup exportGroup = GroupImportMessage.CreateGroup(_configuration, distributionList, _userId, folder.Name);
                exportGroup.AddressBook = folder.FolderType == BasicFolderType.PublicContactFolder ? ResourceTextLookup.LookupString(-1681625442) : folder.Name;
                saved = exportGroup.Save();
                // Only newly created groups enter this set, which gates StoreGroupMembers; the key
                // is added even when Save returned false.
                exportedGroupIds.Add(id);
            }
            else
            {
                group.Code = 201;
                group.Reason = "skip existing group";
            }

            if (saved)
            {
                group.Save(true, true);
                statistics.GroupExportSuccess++;
            }
        }
        catch (Exception e)
        {
            statistics.GroupExportFailure++;
            group.Code = 500;
            group.Reason = e.Message;
            group.Save(true,true);
            logger.Warn(e, "StoreGroup: unexpected exception; hash={0}", id);
        }
    }

    /// <summary>
    /// Phase 3 callback. Each member of a group created in this run is resolved to a key by its
    /// item id, by resolving its email address, or by storing an orphan contact built from its
    /// mailbox. It is then linked to the group. A member whose key ends up in neither set gets no
    /// link.
    /// </summary>
    private void StoreGroupMembers(Item matchedItem, UserStatistics statistics, ExchangeFolder folder)
    {
        string item;
        InternalGroupMember groupMember;
        string groupId;
        // Passed as isGroupMember to every contact stored on behalf of a member.
        bool isGroupMembersExportedAsContacts = true;
        groupId = GroupImportMessage.FormatItemId(matchedItem.ItemId, _userId);
        // Groups skipped as existing, found in history or not created are not in this set, so
        // their members are never processed.
        if (!exportedGroupIds.Contains(groupId))
        {
            return;
        }
        logger.Debug("StoreGroupMembers for group hash={0}", groupId);
        // Export related contacts
        try
        {
            Item exportGroupItem = exchangeService.GetDistributionList(matchedItem.ItemId, PropertySet.Standard);
            logger.Debug("StoreGroupMembers a");
            // Expansion yields the members as mailboxes; nested lists appear as PrivateDL entries.
            ExpandDistributionListResponse resp = exchangeService.ExpandDistributionList(exportGroupItem.ItemId, PropertySet.Standard);
            if (resp == null)
            {
                logger.Warn("StoreGroupMembers no ExpandDistributionListResponse");
                return;
            }
            IList<Mailbox> members = resp.Mailboxes;
            if (members == null)
            {
                logger.Warn("StoreGroupMembers no members");
                return;
            }
            logger.Debug("StoreGroupMembers b memeber.size={0}", members.Count);
            foreach (Mailbox member in members)
            {
                // True while the member is handled by its item id; cleared when that route throws,
                // which sends it to the email search below.
                bool memberUseItemId = false;
                item = null;
               
                if (member.ItemId != null)
                {
                    memberUseItemId = true;
                    logger.Debug("StoreGroupMembers member mbox={0}; type={1}; id={2}", member.EmailAddress, member.ItemId.Id, member.Type);
                    // PrivateDL members get a group key in the format StoreGroup uses, others a
                    // contact key as in phase 1, so the set lookups match keys formed in earlier
                    // phases.
                    item = (member.Type == MailboxType.PrivateDL) ? GroupImportMessage.FormatItemId(member.ItemId, _userId) : ContactImportMessage.FormatContactKey(member.ItemId.Id, _userId);
                    logger.Debug("StoreGroupMembers member gal-id={0}", member.EmailAddress, item);
                    // For a PrivateDL member this check looks at group ids; an unknown one goes
                    // to GetContact, which can fail and send it down the email path.
                    if (member.Type == MailboxType.PrivateDL ? !allExportedGroupIds.Contains(item) : !allExportedContactIds.Contains(item))
                    {
                        logger.Debug("group member not exported: {0} {1}", member.EmailAddress, member.ItemId.Id);
                        try
                        {
                            logger.Debug("StoreGroupMembers aa getMbox {0}; id={1}", member.EmailAddress, member.ItemId.Id);

                            Independentsoft.Exchange.Contact contact = exchangeService.GetContact(member.ItemId, PropertySet.Standard);
                            // If GetContact returns null without throwing, memberUseItemId stays
                            // true and the member goes straight to linking with its key unchanged.
                            if (contact != null)
                            {
                                logger.Debug("StoreGroupMembers ab found contact for {0}; id={1}", member.EmailAddress, member.ItemId.Id);
                                StoreContact(contact, contact, member, statistics, folder, item, isGroupMembersExportedAsContacts);

                                // A member whose contact key is still missing from the set is
                                // skipped rather than linked.
                                if (!allExportedContactIds.Contains(item))
                                {
                                    logger.Warn("group member STILL not exported: {0} {1}", member.EmailAddress, member.Name);
                                    continue;
                                }
                                logger.Debug("StoreGroupMembers ab found contact EXPORTED for {0}; hash={1}", member.EmailAddress, item);
                            }

                        }
                        catch (Exception ex)
                        {
                            logger.Warn(ex, "Failed to add group member: id=" + member.ItemId.Id + " email=" + member.EmailAddress);
                            // Sends the member to the lookup by email address below.
                            memberUseItemId = false;
                        }
                    }
                }
                // Members without an item id, or whose id route threw, are searched by address.
                if (!memberUseItemId)
                {
                    logger.Debug("StoreGroupMembers ab export contact NOT gx500", member.EmailAddress, member.Name, member.Type, member.RoutingType);
                    item = SearchForContactByEmail(statistics, folder, member, isGroupMembersExportedAsContacts);
                    if (item == null)
                    {
                        // add orphaned contacts
                        if (!StringUtil.IsValidEmail(member.EmailAddress))
                        {
                            continue;
                        }
                        logger.Warn("group member NOT FOUND: {0} {1}", member.EmailAddress, member.Name);

                        // The orphan key is built from the email address, so the same address in
                        // several lists maps to one contact through the repeat check in
                        // StoreContact.
                        item = ContactImportMessage.FormatContactKey(member.EmailAddress, _userId);
                        StoreContact(null, null, member, statistics, folder, item, isGroupMembersExportedAsContacts);
                        if (!allExportedContactIds.Contains(item))
                        {
                            logger.Warn("group member orphan NOT exported: {0} {1}", member.EmailAddress, member.Name);
                            continue;
                        }
                    }
                }
                // GroupName comes from the fetched list; GroupId is the key StoreGroup used for
                // it.
                groupMember = new InternalGroupMember(_configuration, _userId)
                {
                    UserId = _userId,
                    GroupName = exportGroupItem.DisplayName,
                    GroupId = groupId
                };

                // Example: a nested list whose key is in allExportedGroupIds is linked with
                // IsGroup true; a PrivateDL key missing there falls to the contact check, which
                // does not hold group keys, so no link is made.
                if (member.Type == MailboxType.PrivateDL && allExportedGroupIds.Contains(item))
                {
                    groupMember.IsGroup = true;
                    groupMember.MemberId = item;
                    logger.Debug("StoreGroupMembers group member group={0}; name={1} group id={2}", item, groupMember.GroupName, groupId);
                }
                else if (allExportedContactIds.Contains(item))
                {
                    groupMember.IsGroup = false;
                    groupMember.MemberId = item;
                    logger.Debug("StoreGroupMembers group member contact={0}; name={1} group id={2}", item,groupMember.GroupName, groupId);
                }
                // MemberId stays null when neither set holds the key, and then no link is stored.
                if (groupMember.MemberId != null)
                {
                    groupMember.Save();
                    logger.Debug("StoreGroupMembers group linked contact/distlist hash={0}; name={1} group id={2}", item, groupMember.GroupName, groupId);
                }
                else
                {
                    logger.Debug("StoreGroupMembers skip group link store hash={0}; name={1} group id={2}", item, groupMember.GroupName, groupId);
                }

            }
           
        }
        catch (Exception e)
        {
            logger.Warn(e, "StoreGroupMembers: unexpected exception; hash={0}", groupId);
            // A failure in the expansion or the member loop stops the remaining members of this
            // group and records one 500 result under the group key with the action name
            // addMembers.
            ItemResult.SaveGroupExportResult(_configuration, statistics,
               groupId, _user.ImportName, "addMembers", e, 500);
        }

    }
    /// <summary>
    /// Resolves the member's address and stores the first resolution whose key ends up in
    /// allExportedContactIds, returning that key; returns null when none does or the resolve call
    /// throws.
    /// </summary>
    private string SearchForContactByEmail(UserStatistics statistics, ExchangeFolder folder,
       Mailbox mailbox, bool isGroupMember)
    {
        logger.Debug("SearchForContactByEmail mbox={0}; name={1}", mailbox.EmailAddress,mailbox.Name);

        try
        {

            ResolveNamesResponse response = exchangeService.ResolveName(mailbox.EmailAddress, ResolveNamesSearchScope.ActiveDirectoryContacts, true, PropertySet.Standard);
            foreach (Resolution resolution in response.Resolutions)
            {
                string item;
                // A resolution carrying contact data is stored from that contact and keyed by the
                // resolved mailbox address.
                if (resolution.Contact != null)
                {
                    logger.Debug("SearchForContactByEmail 1{0} {1}", resolution.Contact.Email1Address, resolution.Contact.DisplayName);
                    logger.Debug("SearchForContactByEmail 4 {0} email1={1}; email2={2}; email3={3} disp={4} disp1={5} disp2={6} disp3={7} given={8} surname={9} complete={10} display1as={11} display2as={12} display3as={13}",
                        mailbox.EmailAddress
                        , resolution.Contact.Email1Address, resolution.Contact.Email2Address, resolution.Contact.Email3Address
                        , resolution.Contact.DisplayName, resolution.Contact.Email1DisplayName, resolution.Contact.Email2DisplayName, resolution.Contact.Email3DisplayName
                        , resolution.Contact.GivenName, resolution.Contact.Surname, resolution.Contact.CompleteName
                        , resolution.Contact.Email1DisplayAs, resolution.Contact.Email2DisplayAs, resolution.Contact.Email3DisplayAs
                        );

                    // Same key format as the orphan key in StoreGroupMembers for the same address.
                    item = ContactImportMessage.FormatContactKey(resolution.Mailbox.EmailAddress, _userId);
                    StoreContact(resolution.Contact, resolution.Contact, mailbox, statistics, folder, item, isGroupMember);
                    if (allExportedContactIds.Contains(item))
                    {
                        return item;
                    }
                    logger.Warn("group member orphan NOT exported: {0} {1}", resolution.Contact.Email1Address, resolution.Contact.DisplayName);
                    continue;
                }
                else if (!string.IsNullOrEmpty(resolution?.Mailbox?.ItemId?.Id))
                {
                    logger.Debug("SearchForContactByEmail b found internal contact {0} for {1}", resolution.Mailbox.ItemId.Id, mailbox.EmailAddress);
                    item = ContactImportMessage.FormatContactKey(resolution.Mailbox.ItemId.Id, _userId);
                    try
                    {
                        logger.Debug("SearchForContactByEmail ba getMbox {0}; id={1}", mailbox.EmailAddress, resolution.Mailbox.ItemId.Id);

                        Independentsoft.Exchange.Contact contact = exchangeService.GetContact(resolution.Mailbox.ItemId, PropertySet.Standard);
                        if (contact != null)
                        {
                            logger.Debug("SearchForContactByEmail bab found contact for {0}; id={1}", mailbox.EmailAddress, resolution.Mailbox.ItemId.Id);
                            StoreContact(contact, contact, mailbox, statistics, folder, item, isGroupMember);

                            if (!allExportedContactIds.Contains(item))
                            {
                                logger.Warn("group b mbox member STILL not exported: {0} {1}", resolution.Mailbox.EmailAddress, resolution.Mailbox.Name);
                                continue;
                            }
                            return item;
                        }

                    }
                    catch (Exception e)
                    {
                        // A failed fetch only skips this resolution; the loop moves on to the
                        // next.
                        logger.Warn(e, "SearchForContactByEmail b member:failed check for contact: " + resolution.Mailbox.ItemId.Id);
                    }
                }

            }

        }
        catch (Exception e)
        {
            logger.Warn(ResourceTextLookup.LookupString(-1681621890), e.Message);

        }
        
        // null tells the caller to fall back to an orphan contact.
        return null;
    }
    /// <summary>
    /// Builds an entity holding only the key and asks the store whether it exists for this user;
    /// nothing is written.
    /// </summary>
    private bool ExistsContact(string id, string userId)
    {
        InternalContact contact = new InternalContact(_configuration, userId)
        {
            Id = id
        };

        return contact.Exists();
    }

    /// <summary>
    /// Same existence check as ExistsContact, for groups.
    /// </summary>
    private bool ExistsGroup(string id, string userId)
    {
        InternalGroup contact = new InternalGroup(_configuration, userId)
        {
            Id = id
        };

        return contact.Exists();
    }
}
