/*
 * Copies one user's address books from database tables into Exchange through the Exchange web
 * service in three passes: contacts, then groups, then group membership. ImportAll drives the
 * passes. Each address book is matched to a contacts folder by its name through the shared
 * FolderMapper. Every contact or group created in Exchange is read back and stored in the mapper's
 * caches, keyed by its source id. The membership pass only reads those caches, so it must run
 * after both creation passes. Each item's outcome is reported through
 * ItemResultsHelper.ProcessResults with an HTTP status code.
 */
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Handling address book import.
    /// </summary>
    internal sealed class ExchangeContactImporter
    {
        /// <summary>
        /// Exchange Web service object.
        /// </summary>
        protected ExchangeService ExchangeService;

        /// <summary>
        /// External contact object id map.
        /// </summary>
        protected FolderMapper ItemCache;

        /// <summary>
        /// User as map.
        /// </summary>
        private string _userAsMap;

        /// <summary>
        /// Tool configuration.
        /// </summary>
        private Configuration _configuration;

        /// <summary>
        /// Put address book import in one class.
        /// </summary>
        /// <param name="configuration">Tool configuration.</param>
        /// <param name="exchangeService">Exchange Web service object.</param>
        /// <param name="userAsMap">User as map.</param>
        /// <param name="externalContactObjectIdMap">External contact object id map.</param>
        public ExchangeContactImporter(Configuration configuration, ExchangeService exchangeService,
            string userAsMap, FolderMapper externalContactObjectIdMap)
        {
            _configuration = configuration;

            ExchangeService = exchangeService;

            _userAsMap = userAsMap;

            // The mapper is shared with the caller. Its contact and distribution-list dictionaries
            // are filled during the creation passes and read in the membership pass, so an id
            // cached earlier is treated as already imported.
            ItemCache = externalContactObjectIdMap;
        }

        /// <summary>
        /// Logger.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger(StringTable.xp(1968673445));
        /// <summary>
        /// Run the process.
        /// </summary>
        /// <param name="userStatistics">User statistics.</param>
        /// <param name="contactType">Contact type.</param>
        /// <param name="sharedMailbox">Shared mailbox.</param>
        public void ImportAll(UserStatistics userStatistics,
            InternalContact.ContactType contactType, bool sharedMailbox)
        {
            _logger.Debug(StringTable.xp(1968673436));
            // Reads the address-book rows for this user. The same filter key id is used in
            // CreateFilter and LoadGroupMembers, so all three queries are scoped to the same user
            // value.
            TableEntry[] addressBooks =
                DbAccessFactory.Create(
                    _configuration,
                    typeof(InternalAddressBook),
                    _userAsMap,
                    true).GetEntries(
                        StringTable.xp(1968680914),
                        _userAsMap);

            userStatistics.UpdateStatus(
                StringTable.xp(1968673526),
                MigrationState.Creating);

            // book, parentFolder and members are reused across loop iterations. Only bookList
            // holds on to the loaded books.
            InternalAddressBook book;
            List<InternalAddressBook> bookList =
                new List<InternalAddressBook>();

            List<InternalGroupMember> members;
            FolderId parentFolder;

            // Each book is loaded, kept in bookList and its contacts imported at once. An
            // exception from ImportContacts leaves this loop, so later books are neither loaded
            // nor imported.
            foreach (TableEntry entry in addressBooks)
            {
                book = new InternalAddressBook(
                    _configuration,
                    _userAsMap);

                book.Load(entry.Id);
                bookList.Add(book);

                // The folder is looked up by book name. The group pass asks for it again by the
                // same name, so a book's groups and its contacts are sent to the folder returned
                // for that name.
                parentFolder = ItemCache.GetOrCreateContacts(book.Name);

                ImportContacts(
                    userStatistics,
                    book.Name,
                    parentFolder);
            }

            // Status moves to the group phase only after every book's contacts are done. Groups
            // are handled in a second loop over the books already loaded, so those books are not
            // read again.
            userStatistics.UpdateStatus(
                StringTable.xp(1968673519),
                MigrationState.Creating);

            _logger.Debug(StringTable.xp(1968673478));
            // Groups are created in their own pass after all contacts, so both caches are complete
            // before membership is resolved.
            foreach (InternalAddressBook ab in bookList)
            {
                parentFolder = ItemCache.GetOrCreateContacts(ab.Name);
                ImportGroups(userStatistics, ab.Name, parentFolder);
            }

            userStatistics.UpdateStatus(
                StringTable.xp(1968673342),
                MigrationState.Creating);

            _logger.Debug(StringTable.xp(1968673308));
            // Memberships for every book of the user are loaded at once. UpdateGroupMembers then
            // filters them per group.
            members = LoadGroupMembers();
            UpdateGroupMembers(userStatistics, members);
        }

        /// <summary>
        /// Import external contacts to person folder.
        /// </summary>
        /// <param name="userStatistics">User statistics.</param>
        /// <param name="bookName">Book name.</param>
        /// <param name="personFolder">Target folder.</param>
        private void ImportContacts(UserStatistics userStatistics,
            string bookName, FolderId personFolder)
        {
            // Failures in reading rows or loading a contact are logged here and rethrown wrapped,
            // which aborts this book and ImportAll. Failures in creating a single contact are
            // caught inside ImportContact and do not reach this handler.
            try
            {
                InternalContact contact;

                IDbAccess ia =
                    DbAccessFactory.Create(
                        _configuration,
                        typeof(InternalContact),
                        _userAsMap,
                        true);

                Dictionary<string, object> filterParams = CreateFilter(bookName);

                // Rows are filtered by both user and book name, so a contact is imported only into
                // its own book's folder.
                foreach (TableEntry item in ia.GetEntries(filterParams))
                {
                    contact = new InternalContact(
                        _configuration, _userAsMap);

                    try
                    {
                        // A load that returns false throws. The outer catch then stops the
                        // remaining contacts of this book instead of skipping only the one that
                        // failed.
                        if (contact.Load(item.Id))
                        {
                            ImportContact(
                                contact,
                                userStatistics,
                                ia,
                                personFolder);
                        }
                        else
                        {
                            throw new Exception(
                                string.Format(
                                    StringTable.xp(1968673395),
                                    item.Id));
                        }
                    }
                    finally
                    {
                        // Runs whether the import succeeded or threw, so each loaded contact is
                        // disposed before the next row is read.
                        contact.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, StringTable.xp(1968680634) + exc.Message);
                throw new AutodiscoverException(
                    string.Format(
                        StringTable.xp(1968680701),
                        exc.Message), exc);
            }
        }
        /// <summary>
        /// Put contact to target folder.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <param name="userStatistics">User statistics.</param>
        /// <param name="idb">Db provider instance.</param>
        /// <param name="personFolder">Target folder.</param>
        private void ImportContact(InternalContact contact,
            UserStatistics userStatistics, IDbAccess idb,
            FolderId personFolder)
        {
            try
            {
                // A contact id already in the cache is not sent to Exchange again. It is reported
                // with status Created and a base message carrying the id and 0.
                if (ItemCache.ContainsContactItem(contact.Id))
                {
                    ItemResultsHelper.ProcessResults(
                        _configuration,
                        idb,
                        userStatistics,
                        new BatchResult[]
                        {
                            new BatchResult(
                                contact.Id,
                                (int)HttpStatusCode.Created,
                                StringTable.xp(1968678738))
                        },
                        MessageType.Import,
                        new IImportMessage[]
                        {
                            new ImportMessageBase(
                                contact.Id,
                                0)
                        },
                        _userAsMap);
                }
                else
                {
                    // Converts the source contact to an Exchange contact message. The same object
                    // is passed to ProcessResults below as the import message.
                    ContactImportMessage result = ContactImportMessage.ToExchangeContact(
                        _configuration,
                        contact,
                        _userAsMap);

                    // CreateItem returns only the new item's id, so the full contact is fetched
                    // back with that id.
                    ItemId cid = ExchangeService.CreateItem(
                        result.GetExchangeContact(),
                        personFolder);

                    // Caching the fetched contact under the source id lets GetMemberItems resolve
                    // members by source id. It also makes a later call for the same id take the
                    // Created branch above.
                    ItemCache.GetContactItems()[contact.Id] = ExchangeService.GetContact(
                        cid);

                    // Success is reported with status OK, together with the conversion result.
                    ItemResultsHelper.ProcessResults(
                        _configuration,
                        idb,
                        userStatistics,
                        new BatchResult[]
                        {
                            new BatchResult(
                                contact.Id,
                                (int)HttpStatusCode.OK,
                                StringTable.xp(1968678563))
                        },
                        MessageType.Import,
                        new IImportMessage[] { result },
                        _userAsMap);
                }
            }
            catch (Exception exc)
            {
                // Any failure in converting, creating, fetching or reporting is recorded as status
                // 500 with the exception text. The exception is not rethrown, so the caller's loop
                // goes on with the next contact. This overload of ProcessResults takes no import
                // messages.
                ItemResultsHelper.ProcessResults(
                        _configuration,
                        idb,
                        userStatistics,
                        new BatchResult[]
                        {
                            new BatchResult(
                                contact.Id,
                                (int)HttpStatusCode.InternalServerError,
                                exc.Message)
                        },
                        MessageType.Import,
                        _userAsMap);
            }
        }
        /// <summary>
        /// Making the filters.
        /// </summary>
        /// <param name="bookName">Book name.</param>
        private Dictionary<string, object> CreateFilter(string bookName)
        {
            // Returns a new dictionary on each call with two entries, the user value and the book
            // name. One caller's filter is never shared with another's.
            return new Dictionary<string, object>()
            {
                {
                    StringTable.xp(1968680914),
                    _userAsMap
                },
                {
                    StringTable.xp(1968672146),
                    bookName
                }
            };
        }
        /// <summary>
        /// Processing groups in a specific address book.
        /// </summary>
        /// <param name="userStatistics">User statistics.</param>
        /// <param name="bookName">Book name.</param>
        /// <param name="personFolder">Target folder.</param>
        private void ImportGroups(UserStatistics userStatistics,
            string bookName, FolderId personFolder)
        {
            // Mirrors ImportContacts for groups. A read or load failure is logged and rethrown
            // wrapped, which stops this book's groups and ends ImportAll.
            try
            {
                InternalGroup group;

                IDbAccess gpa =
                    DbAccessFactory.Create(
                        _configuration,
                        typeof(InternalGroup),
                        _userAsMap,
                        true);

                Dictionary<string, object> filterParams = CreateFilter(bookName);

                foreach (TableEntry item in gpa.GetEntries(filterParams))
                {
                    group = new InternalGroup(_configuration, _userAsMap);
                    try
                    {
                        // A group that fails to load throws here and ends the loop for the whole
                        // book.
                        if (group.Load(item.Id))
                        {
                            ImportGroup(
                                group,
                                userStatistics,
                                gpa,
                                personFolder);
                        }
                        else
                        {
                            throw new Exception(
                                string.Format(
                                    StringTable.xp(1968672140),
                                    item.Id));
                        }
                    }
                    finally
                    {
                        // Each loaded group is disposed, even when ImportGroup or Load threw.
                        group.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, StringTable.xp(1968680634) + exc.Message);
                throw new AutodiscoverException(
                    string.Format(
                        StringTable.xp(1968680701),
                        exc.Message), exc);
            }
        }
        /// <summary>
        /// Create the group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="userStatistics">User statistics.</param>
        /// <param name="gpa">Group provider instance.</param>
        /// <param name="personFolder">Target folder.</param>
        private void ImportGroup(InternalGroup group, UserStatistics userStatistics,
            IDbAccess gpa, FolderId personFolder)
        {
            try
            {
                // A group already cached is reported as Created without a call to Exchange. Unlike
                // contacts, groups are reported with MessageType.ProductivityImport.
                if (ItemCache.ContainsDistributionListItem(group.Id))
                {
                    ItemResultsHelper.ProcessResults(
                        _configuration,
                        gpa,
                        userStatistics,
                        new BatchResult[]
                        {
                            new BatchResult(
                                group.Id,
                                (int)HttpStatusCode.Created,
                                StringTable.xp(1968678738))
                        },
                        MessageType.ProductivityImport,
                        new IImportMessage[]
                        {
                            new ImportMessageBase(
                                group.Id,
                                0)
                        },
                        _userAsMap);
                }
                else
                {
                    // Builds the Exchange distribution-list message from the source group. Its
                    // members are not filled in here, because they are added later by
                    // UpdateGroupMembers.
                    GroupImportMessage result = GroupImportMessage.CreateGroupMessage(
                        _configuration,
                        group);

                    ItemId gid = ExchangeService.CreateItem(
                        result.GetItem(),
                        personFolder);

                    // The created item is fetched back as a generic Item and cached by source
                    // group id. UpdateGroupMembers later casts this entry to Item to read its
                    // ItemId.
                    ItemCache.GetDistributionListItems()[group.Id] = ExchangeService.GetItem<Independentsoft.Exchange.Item>(
                        gid);

                    // The group's success is reported with status OK and the built message.
                    ItemResultsHelper.ProcessResults(
                        _configuration,
                        gpa,
                        userStatistics,
                        new BatchResult[]
                        {
                            new BatchResult(
                                group.Id,
                                (int)HttpStatusCode.OK,
                                StringTable.xp(1968678563))
                        },
                        MessageType.ProductivityImport,
                        new IImportMessage[] { result },
                        _userAsMap);
                }
            }
            catch (Exception exc)
            {
                // A group failure is recorded as status 500 with the exception text and is not
                // rethrown, so the remaining groups still get created.
                ItemResultsHelper.ProcessResults(
                        _configuration,
                        gpa,
                        userStatistics,
                        new BatchResult[]
                        {
                            new BatchResult(
                                group.Id,
                                (int)HttpStatusCode.InternalServerError,
                                exc.Message)
                        },
                        MessageType.ProductivityImport,
                        _userAsMap);
            }
        }
        /// <summary>
        /// Processing groups and address book members.
        /// </summary>
        /// <param name="userStatistics">User statistics.</param>
        /// <param name="members">List of members.</param>
        private void UpdateGroupMembers(UserStatistics userStatistics,
            List<InternalGroupMember> members)
        {
            List<Item> listItems;

            // Iterates every group in the cache, including ones cached before this run. Nothing is
            // added to or removed from the dictionary inside the loop.
            foreach (string groupId in ItemCache.GetDistributionListItems().Keys)
            {
                // Narrows the user's memberships to this group, then turns them into cached
                // Exchange items. Members not in any cache are dropped.
                listItems =
                    GetMemberItems(GetGroupMembers(members, groupId));

                // A group with no resolvable members gets no update call. Its Exchange item keeps
                // whatever members it was created with.
                if (listItems.Count > 0)
                {
                    try
                    {
                        _logger.Debug(
                            string.Format(
                                StringTable.xp(1968672033),
                                ItemCache.GetDistributionListItems()[groupId]));

                        // The update targets the cached group's ItemId. The change carries
                        // extended properties built from the member items' data.
                        ItemChange update = new ItemChange(
                            ((Item)ItemCache.GetDistributionListItems()[groupId]).ItemId,
                            ExchangeItemPropertyBuilder.BuildExtendedProperties(listItems));

                        ExchangeService.UpdateItem(update);
                    }
                    catch (Exception exc)
                    {
                        // A failed update is saved as a group result with status 500 and a null
                        // group entry. The loop then goes on to the next group.
                        ItemResult.SaveGroupImportResult(
                            _configuration,
                            userStatistics,
                            null,
                            _userAsMap,
                            string.Format(
                                StringTable.xp(1968672012),
                                exc.Message),
                            exc,
                            (int)HttpStatusCode.InternalServerError);
                    }
                }
            }
        }

        /// <summary>
        /// Processing group memberships.
        /// </summary>
        /// <returns>List of group memberships.</returns>
        private List<InternalGroupMember> LoadGroupMembers()
        {
            // Memberships are read through their own data-access object for InternalGroupMember
            // rows.
            IDbAccess gmpa =
                        DbAccessFactory.Create(
                            _configuration,
                            typeof(InternalGroupMember),
                            _userAsMap,
                            true);

            // Only the user value is used as a filter, with no book name, so memberships from all
            // of the user's books come back together.
            Dictionary<string, object> filter = new Dictionary<string, object>();
            filter.Add(
                StringTable.xp(1968680914),
                _userAsMap);

            TableEntry[] gmit = gmpa.GetEntries(filter);

            List<InternalGroupMember> members = new List<InternalGroupMember>();
            foreach (TableEntry item in gmit)
            {
                InternalGroupMember member = new InternalGroupMember(
                    _configuration,
                    _userAsMap);

                // The return value of Load is not checked, so each row's member is added to the
                // list whatever the load result.
                member.Load(item.Id);
                members.Add(member);
            }

            return members;
        }
        /// <summary>
        /// Listing items of group members.
        /// </summary>
        /// <param name="members">List of members.</param>
        /// <returns>List of items.</returns>
        private List<Item> GetMemberItems(List<InternalGroupMember> members)
        {
            List<Item> listItems = new List<Item>();
            foreach (InternalGroupMember member in members)
            {
                // IsGroup chooses which cache to look in, so a nested group is added as the
                // group's own Exchange item. For example, members contact c1 (cached), contact c2
                // (not cached) and group g1 (cached) give two items: c1's contact and g1's list.
                if (member.IsGroup)
                {
                    if (ItemCache.ContainsDistributionListItem(member.MemberId))
                    {
                        listItems.Add(
                            (Item)ItemCache.GetDistributionListItems()[member.MemberId]);
                    }
                }
                else
                {
                    if (ItemCache.ContainsContactItem(member.MemberId))
                    {
                        listItems.Add(
                            (Item)ItemCache.GetContactItems()[member.MemberId]);
                    }
                }
            }
            // The list keeps the order of the memberships passed in. It may be empty when no
            // member id is cached.
            return listItems;
        }
        /// <summary>
        /// Listing memberships of a group.
        /// </summary>
        /// <param name="members">List of memberships.</param>
        /// <param name="groupId">Group id.</param>
        /// <returns>List of memberships.</returns>
        private List<InternalGroupMember> GetGroupMembers(
            List<InternalGroupMember> members, string groupId)
        {
            List<InternalGroupMember> groupMembers =
                new List<InternalGroupMember>();
            foreach (InternalGroupMember member in members)
            {
                // This is a linear scan, called once per cached group, so the cost grows with
                // groups times memberships. For example, memberships with group ids g1, g2 and g1
                // and a groupId of g1 return the first and third.
                if (member.GroupId.Equals(groupId))
                {
                    groupMembers.Add(member);
                }
            }
            return groupMembers;
        }
    }
}
