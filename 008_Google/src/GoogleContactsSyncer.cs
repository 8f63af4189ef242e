/*
 * Pushes locally stored contacts for one import context to Google contacts feeds, either into the
 * user's own contacts or into the domain's shared contacts and profiles. SyncContacts first loads
 * the remote entries it matches against: user contacts plus group memberships, or domain contacts
 * plus profiles. It then walks the local contact rows of the requested type, turns each into
 * ContactConverter items tagged with an operation code, and sends them in chunks through
 * ImportBatch. ImportBatch sends a chunk either as one batch request or entry by entry, hands the
 * results to ItemResultsHelper, and resends items that need another attempt until the retry limit.
 * LoadGroupMembers fills groupLinks and memberGroups, and it must run before GetGroupLinks adds
 * group memberships to user entries.
 */
using Google.GData.Client;
using Google.GData.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using NLog;

/// <summary>
/// Operation codes on converters are 0 insert, 1 update, 2 delete and 3 no change, as
/// ImportIndividually handles them.
/// </summary>
internal sealed class GoogleContactsSyncer : GMailServiceBase
{
    private static Logger Log = LogManager.GetLogger(StringResolver.GetString(1460000152));

    private static string GroupsFeedFormat = StringResolver.GetString(1460000945);

    private static string ContactsFeedFormat = StringResolver.GetString(1460000986);

    private static string ProfilesFeedFormat = StringResolver.GetString(1460000188);

    private static string MyContactsGroupKey = StringResolver.GetString(1460000070);

    /// <summary>
    /// Maps a group key (a system group name, or the value of the mapper's extended property) to
    /// the group's absolute id URI. ProcessGroupsFeed fills it, and a later entry with the same key
    /// overwrites an earlier one.
    /// </summary>
    private Dictionary<string, string> groupLinks = new Dictionary<string, string>();

    /// <summary>
    /// Maps a member id to the distinct group ids it belongs to. LoadGroupMembers builds it from
    /// stored rows, and GetGroupLinks reads it by converter key.
    /// </summary>
    private Dictionary<string, List<string>> memberGroups = new Dictionary<string, List<string>>();

    /// <summary>
    /// Group membership table for this context, created once per syncer. LoadGroupMembers reads it
    /// and DeleteLocalGroupMembers clears it.
    /// </summary>
    private IDbAccess groupMemberDb;

    private string userEmail;

    public GoogleContactsSyncer(Configuration configuration, UserConfiguration user, ContactsClient service) : base(configuration)
    {
        ContextName = user.ImportName;
        userEmail = GoogleAddressUtil.GetEmail(user, configuration, Direction.Import);
        GMailService = service;
        // ContextName is set first because it is passed here as the context of the table access.
        groupMemberDb = DbAccessFactory.Create(Config, typeof(InternalGroupMember), ContextName, true, false);
    }

    private Dictionary<string, AbstractEntry> LoadEntries(Uri feedUrl, string postfix)
    {
        // Runs one feed query and returns its entries keyed by GetEntriesByKey. Contacts pass the
        // contact id extended property name, profiles pass null, and CreateDomainEntries looks
        // profiles up by lowercased email address.
        var query = new ContactsQuery();
        query.Uri = feedUrl;
        var feed = (ContactsFeed)QueryFeed(query);
        return GetEntriesByKey(feed, postfix);
    }

    private Dictionary<string, AbstractEntry> LoadUserContacts()
    {
        return LoadEntries(new Uri(string.Format(ContactsFeedFormat, Config.HttpScheme, userEmail)), ContactConverter.IdExtendedPropertyName);
    }

    private Dictionary<string, AbstractEntry> LoadDomainContacts()
    {
        // Domain feeds put only the domain part of the user's address where user feeds put the
        // full address.
        return LoadEntries(new Uri(string.Format(ContactsFeedFormat, Config.HttpScheme, StringUtil.GetEmailDomainPart(userEmail))), ContactConverter.IdExtendedPropertyName);
    }

    private Dictionary<string, AbstractEntry> LoadDomainProfiles()
    {
        return LoadEntries(new Uri(string.Format(ProfilesFeedFormat, Config.HttpScheme, StringUtil.GetEmailDomainPart(userEmail))), null);
    }

    /// <summary>
    /// Must run before GetGroupLinks, since it fills groupLinks from the remote groups feed,
    /// following linked pages, and memberGroups from stored rows. SyncContacts calls it only in
    /// user mode.
    /// </summary>
    public void LoadGroupMembers()
    {
        Log.Debug(StringResolver.GetString(1460000119));
        var feedUrl = new Uri(string.Format(GroupsFeedFormat, Config.HttpScheme, userEmail));
        var query = new GroupsQuery();
        query.Uri = feedUrl;
        var feed = (GroupsFeed)QueryFeed(query);
        ProcessGroupsFeed(feed);
        // Rows are filtered on two resolved column names, one equal to the context name and one
        // equal to false, then ordered by a resolved column; each row is reloaded by id into an
        // InternalGroupMember.
        var conditions = new Dictionary<string, object>()
        {
            [StringResolver.GetString(1460000023)] = ContextName,
            [StringResolver.GetString(1460000010)] = false
        };
        var entries = groupMemberDb.GetEntriesOrdered(conditions, StringResolver.GetString(1460001044));
        var members = new List<InternalGroupMember>();
        for (int i = 0; i < entries.Length; i++)
        {
            var entry = new InternalGroupMember(Config, ContextName);
            entry.Load(entries[i].Id);
            members.Add(entry);
        }

        Log.Debug(StringResolver.GetString(1460000056));
        // Debug summary only: counts members per GroupId and GroupName pair, sorted by GroupId,
        // and changes no state.
        foreach (var group in
            from e in members
            group e by new
            {
                e.GroupId,
                e.GroupName
            } into e
            orderby e.Key.GroupId
            select new
            {
                GroupMembers = e.Key,
                Count = e.Count()
            })
        {
            Log.Debug(string.Format(StringResolver.GetString(1459999956), group.GroupMembers.GroupName, group.GroupMembers.GroupId, group.Count));
        }

        // Builds memberGroups without duplicates. For example, rows (m1,g1), (m1,g1), (m1,g2) end
        // up as m1 -> [g1, g2], and only the first occurrence of each pair is traced.
        foreach (var member in members)
        {
            if (memberGroups.ContainsKey(member.MemberId))
            {
                if (!memberGroups[member.MemberId].Contains(member.GroupId))
                {
                    memberGroups[member.MemberId].Add(member.GroupId);
                    Log.Trace(StringResolver.GetString(1459999978) + member.MemberId + StringResolver.GetString(1459999893) + member.GroupId);
                }
            }
            else
            {
                var value = new List<string>
                {
                    member.GroupId
                };
                memberGroups[member.MemberId] = value;
                Log.Trace(StringResolver.GetString(1459999978) + member.MemberId + StringResolver.GetString(1459999893) + member.GroupId);
            }
        }
    }

    /// <summary>
    /// Recursive: after recording this page's groups, it looks up a link in the feed's links and
    /// rewrites part of its href to Config.HttpScheme. It then processes that feed the same way
    /// until no such link is found.
    /// </summary>
    private void ProcessGroupsFeed(GroupsFeed feed)
    {
        Log.Debug(StringResolver.GetString(1459999872));
        foreach (GroupEntry entry in feed.Entries)
        {
            // System groups are keyed by their system group name. Other groups are keyed only
            // through the mapper's extended property, so a non-system group without that property
            // is never recorded.
            if (!string.IsNullOrEmpty(entry.SystemGroup))
            {
                groupLinks[entry.SystemGroup] =entry.Id.AbsoluteUri;
                Log.Debug(StringResolver.GetString(1459999908) + entry.SystemGroup + StringResolver.GetString(1459999825) + entry.Id.AbsoluteUri);
            }
            else if (entry.ExtendedProperties.Count > 0)
            {
                for (int i = 0; i < entry.ExtendedProperties.Count; i++)
                {
                    if (entry.ExtendedProperties[i].Name == ContactGroupMapper.ExtendedPropertyName)
                    {
                        groupLinks[entry.ExtendedProperties[i].Value] = entry.Id.AbsoluteUri;
                        Log.Debug<string, string, string>(StringResolver.GetString(1459999815), (entry.Title == null) ? StringResolver.GetString(1460002138) : entry.Title.Text, entry.ExtendedProperties[i].Value, entry.Id.AbsoluteUri);
                    }
                }
            }
        }

        var atomLink = feed.Links.FindService(StringResolver.GetString(1460002927), null);
        if (atomLink != null)
        {
            var requestUri = new Uri(atomLink.HRef.ToString().Replace(StringResolver.GetString(1460002912), Config.HttpScheme));
            var query = new GroupsQuery();
            query.Uri = requestUri;
            var feedB = (GroupsFeed)QueryFeed(query);
            ProcessGroupsFeed(feedB);
        }
    }

    /// <summary>
    /// Returns links only for group ids that also appear in groupLinks, and skips ids with no
    /// matching remote group. A member with no stored groups still gets the My Contacts link when
    /// that option is on and the group was found.
    /// </summary>
    public List<string> GetGroupLinks(string memberId)
    {
        var links = new List<string>();
        if (memberGroups.ContainsKey(memberId))
        {
            var groupIds = memberGroups[memberId];
            for (int i = 0; i < groupIds.Count; i++)
            {
                if (groupLinks.ContainsKey(groupIds[i]))
                {
                    string groupLink = groupLinks[groupIds[i]];
                    Log.Trace(StringResolver.GetString(1459999775) + memberId + StringResolver.GetString(1459999759) + groupLink);
                    links.Add(groupLink);
                }
            }
        }

        if (Config.UseMyContacts && groupLinks.ContainsKey(MyContactsGroupKey))
        {
            links.Add(groupLinks[MyContactsGroupKey]);
        }

        return links;
    }

    /// <summary>
    /// Directory mode targets the domain's contacts and profiles; otherwise the user's contacts
    /// with group memberships are targeted. Only rows whose Load succeeds and whose Type equals
    /// contactType are converted.
    /// </summary>
    public void SyncContacts(UserStatistics statistics, InternalContact.ContactType contactType, bool importDirectory)
    {
        Log.Debug(StringResolver.GetString(1460000999));
        Dictionary<string, AbstractEntry> userContacts = null;
        Dictionary<string, AbstractEntry> domainContacts = null;
        Dictionary<string, AbstractEntry> domainProfiles = null;

        if (importDirectory)
        {
            domainContacts = LoadDomainContacts();
            domainProfiles = LoadDomainProfiles();
        }
        else
        {
            LoadGroupMembers();
            userContacts = LoadUserContacts();
        }

        // Created per call and handed, with each batch's results, to ItemResultsHelper.
        IDbAccess dbAccess = DbAccessFactory.Create(Config, typeof(InternalContact), ContextName, true, false);
        TableEntry[] entries = dbAccess.GetEntries(StringResolver.GetString(1460000023), ContextName);
        var batch = new List<ContactConverter>();
        bool allSucceeded = true;

        for (int i = 0; i < entries.Length; i++)
        {
            // Checked before each row. Stopping throws, so items still collected in batch are not
            // sent and group members are not deleted.
            if (Controller.Stop)
            {
                throw new BatchException(StringResolver.GetString(1459999795));
            }

            var internalContact = new InternalContact(Config, ContextName);
            if (internalContact.Load(entries[i].Id))
            {
                if (internalContact.Type == (int)contactType)
                {
                    if (importDirectory)
                    {
                        // One contact can yield up to two converters here, a profile update and a
                        // domain contact entry, and null converters are dropped.
                        List<ContactConverter> domainEntries = CreateDomainEntries(domainContacts, domainProfiles, internalContact);
                        if (domainEntries != null)
                        {
                            foreach (ContactConverter item in domainEntries)
                            {
                                if (item != null)
                                {
                                    batch.Add(item);
                                }
                            }
                        }
                    }
                    else
                    {
                        ContactConverter converter = CreateUserEntry(userContacts, internalContact);
                        if (converter != null)
                        {
                            Log.Trace(StringResolver.GetString(1459999710) + internalContact.EmailAddress);
                            batch.Add(converter);
                        }
                        else
                        {
                            Log.Trace(StringResolver.GetString(1459999733) + internalContact.EmailAddress);
                        }
                    }

                    // A chunk is sent when it reaches the configured maximum or 100, whichever
                    // comes first. With GMailMaxBatchCount 50, every 50 items are sent; with 250,
                    // every 100.
                    if (batch.Count == Config.GMailMaxBatchCount || batch.Count == 100)
                    {
                        // The results of all batches are combined, so an earlier batch with a
                        // non-200/201 code is still remembered after a later batch succeeds.
                        allSucceeded &= ImportBatch(batch.ToArray(), dbAccess, statistics, importDirectory ? Config.GMailDomain : userEmail, importDirectory);
                        batch = new List<ContactConverter>();
                    }
                }
            }
        }

        // Sends the remainder that did not fill a chunk.
        if (batch.Count > 0)
        {
            allSucceeded &= ImportBatch(batch.ToArray(), dbAccess, statistics, importDirectory ? Config.GMailDomain : userEmail, importDirectory);
        }

        // Local group memberships are cleared only when every batch reported all items as 200
        // or 201 and local data is not to be retained.
        if (allSucceeded && !Config.RetainLocalData)
        {
            DeleteLocalGroupMembers();
        }
    }

    /// <summary>
    /// A remote contact matched by local id becomes an update carrying the remote edit URI;
    /// otherwise the contact becomes an insert. Either way the entry gets the links from
    /// GetGroupLinks for its key, which relies on LoadGroupMembers having run.
    /// </summary>
    private ContactConverter CreateUserEntry(Dictionary<string, AbstractEntry> userContacts, InternalContact contact)
    {
        ContactConverter converter;
        if (userContacts.ContainsKey(contact.Id))
        {
            var contactEntry = (ContactEntry)userContacts[contact.Id];
            converter = ContactConverter.BuildEntry(Config, contact, contactEntry);
            ((AtomEntry)converter.GetEntry()).EditUri = new AtomUri(new Uri(((AtomEntry)contactEntry).EditUri.Content).AbsoluteUri);
            converter.SetOperation(1);
            Log.Debug(StringResolver.GetString(1459999628) + contact.EmailAddress);
        }
        else
        {
            converter = ContactConverter.BuildNewEntry(Config, contact);
            converter.SetOperation(0);
            Log.Debug(StringResolver.GetString(1459999669) + contact.EmailAddress);
        }

        converter.AddGroupMemberships(GetGroupLinks(converter.GetKey()));
        return converter;
    }

    /// <summary>
    /// SystemAddressBookSyncType decides which parts run: Both and None check profiles, and Both
    /// and Normal check domain contacts.
    /// </summary>
    private List<ContactConverter> CreateDomainEntries(Dictionary<string, AbstractEntry> domainContacts, Dictionary<string, AbstractEntry> domainProfiles, InternalContact contact)
    {
        ContactConverter converter;
        var converters = new List<ContactConverter>();
        if (Config.SystemAddressBookSyncType == SystemAddressBookSyncType.Both || Config.SystemAddressBookSyncType == SystemAddressBookSyncType.None)
        {
            if (!string.IsNullOrEmpty(contact.EmailAddress))
            {
                string key = contact.EmailAddress.ToLowerInvariant();
                // A profile matched by lowercased email is updated, and the local contact gets
                // Operation 2, which changes the domain contact step below.
                if (domainProfiles.ContainsKey(key))
                {
                    var contactEntry = (ContactEntry)domainProfiles[key];
                    converter = BuildEntry(contact, contactEntry);
                    converter.SetOperation(1);
                    contact.Operation = 2;
                    converters.Add(converter);
                }
            }
        }

        if (Config.SystemAddressBookSyncType == SystemAddressBookSyncType.Both || Config.SystemAddressBookSyncType == SystemAddressBookSyncType.Normal)
        {
            converter = null;
            if (domainContacts.ContainsKey(contact.Id))
            {
                var contactEntry = (ContactEntry)domainContacts[contact.Id];
                string hash = ContactConverter.GetMd5Hash(contactEntry);
                bool unchanged = false;
                if (hash != null && hash.Equals(contact.MD5Hash))
                {
                    unchanged = true;
                }

                converter = BuildEntry(contact, contactEntry);
                // With Both, a contact matched to a profile has Operation 2, so an existing domain
                // contact for it is deleted and a missing one is not created. Otherwise an equal
                // stored MD5 hash gives 3 (no change), and a different or null hash gives 1.
                if (contact.Operation == 2)
                {
                    converter.SetOperation(2);
                }
                else if (unchanged)
                {
                    converter.SetOperation(3);
                }
                else
                {
                    converter.SetOperation(1);
                }
            }
            else if (contact.Operation != 2)
            {
                converter = ContactConverter.BuildNewEntry(Config, contact);
                converter.SetOperation(0);
            }

            if (converter != null)
            {
                converters.Add(converter);
            }
        }

        return converters;
    }

    private ContactConverter BuildEntry(InternalContact contact, ContactEntry contactEntry)
    {
        return ContactConverter.BuildEntry(Config, contact, contactEntry);
    }

    /// <summary>
    /// Every entry whose key equals an id is included, so an id listed twice adds its entries twice
    /// and an id with no matching entry adds nothing.
    /// </summary>
    private List<ContactConverter> BuildEntries(List<string> ids, ContactConverter[] entries)
    {
        // Retried items are sent again as they were built for the failed attempt, so each keeps
        // its operation, its edit link and its group memberships.
        var converters = new List<ContactConverter>();
        foreach (string item in ids)
        {
            converters.AddRange(Array.FindAll(entries, converter => converter.GetKey() == item));
        }

        return converters;
    }

    /// <summary>
    /// Resends the selected entries after WaitBeforeRetry. This recurses through ImportBatch, which
    /// checks the retry limit.
    /// </summary>
    private bool RetryFailed(List<string> ids, ContactConverter[] entries, IDbAccess dbAccess, UserStatistics statistics, string target, bool importDirectory)
    {
        List<ContactConverter> converters = BuildEntries(ids, entries);
        WaitBeforeRetry();
        return ImportBatch(converters.ToArray(), dbAccess, statistics, target, importDirectory);
    }

    /// <summary>
    /// Sends each entry on its own and builds one BatchResult per entry, carrying the entry's batch
    /// id, so ImportBatch processes both sending paths' results alike.
    /// </summary>
    private BatchResult[] ImportIndividually(ContactConverter[] entries, string feedUrl, bool importDirectory)
    {
        var feedUri = new ContactsQuery(feedUrl);
        var results = new List<BatchResult>();
        foreach (ContactConverter converter in entries)
        {
            var batchResult = new BatchResult();
            batchResult.Id = ((AtomEntry)converter.GetEntry()).BatchData.Id;
            try
            {
                // In directory mode, codes 0 to 3 mean insert, update, delete or no request. In
                // user mode only 0 and 1 send anything. Any code that sends nothing still reports
                // 200.
                if (importDirectory)
                {
                    if (converter.GetOperation() == 0)
                    {
                        InsertEntry(new Uri(feedUrl), converter.GetEntry());
                        batchResult.Reason = StringResolver.GetString(1459999650);
                    }
                    else if (converter.GetOperation() == 1)
                    {
                        UpdateEntry(converter.GetEntry());
                        batchResult.Reason = StringResolver.GetString(1459999568);
                    }
                    else if (converter.GetOperation() == 2)
                    {
                        DeleteEntry(converter.GetEntry());
                        batchResult.Reason = StringResolver.GetString(1459999558);
                    }
                    else if (converter.GetOperation() == 3)
                    {
                        batchResult.Reason = StringResolver.GetString(1459999604);
                    }

                    batchResult.Code = 200;
                }
                else
                {
                    if (converter.GetOperation() == 0)
                    {
                        InsertEntry(new Uri(feedUrl), converter.GetEntry());
                        batchResult.Reason = StringResolver.GetString(1459999650);
                    }
                    else if (converter.GetOperation() == 1)
                    {
                        UpdateEntry(converter.GetEntry());
                        batchResult.Reason = StringResolver.GetString(1459999568);
                    }

                    batchResult.Code = 200;
                }
            }
            catch (GDataRequestException ex)
            {
                // When the request exception wraps another, the response is parsed into a result.
                // If parsing gives null, or there is no inner exception, the item is recorded as
                // 500 with the exception message. Other exception types are not caught and end the
                // whole import.
                if (ex.InnerException != null)
                {
                    batchResult = ParseBatchResult(ex.InnerException.Message, ex.ResponseString);
                    if (batchResult == null)
                    {
                        batchResult = new BatchResult();
                        batchResult.Code = 500;
                        batchResult.Reason = ex.Message;
                    }

                    // The batch id is set again because batchResult was replaced by the parsed or
                    // new result.
                    batchResult.Id = ((AtomEntry)converter.GetEntry()).BatchData.Id;
                }
                else
                {
                    batchResult.Code = 500;
                    batchResult.Reason = ex.Message;
                }
            }

            results.Add(batchResult);
        }

        return results.ToArray();
    }

    /// <summary>
    /// Returns true only if every result of this attempt is 200 or 201. When some items need
    /// another attempt, it returns whatever the retry returns.
    /// </summary>
    private bool ImportBatch(ContactConverter[] entries, IDbAccess dbAccess, UserStatistics statistics, string target, bool importDirectory)
    {
        foreach (ContactConverter atom in entries)
        {
            // For user contacts the batch operation type comes from the converter's code: 0 uses
            // the default type and 1 uses update, and other codes leave the type as built.
            if (!importDirectory)
            {
                if (atom.GetOperation() == 0)
                {
                    ((AtomEntry)atom.GetEntry()).BatchData.Type = GDataBatchOperationType.Default;
                }
                else if (atom.GetOperation() == 1)
                {
                    ((AtomEntry)atom.GetEntry()).BatchData.Type = GDataBatchOperationType.update;
                }
            }
        }

        Log.Debug(string.Format(StringResolver.GetString(1459999588), entries.Length));
        BatchResult[] results = null;
        // Directory imports, or the alternate option, go entry by entry; otherwise the whole array
        // goes as one batch request to the target's contacts feed.
        if (Config.UseAlternateContactImport | importDirectory)
        {
            results = ImportIndividually(entries, string.Format(ContactsFeedFormat, Config.HttpScheme, target), importDirectory);
        }
        else
        {
            IEntryHolder[] holders = entries;
            results = BatchByUri(holders, string.Format(ContactsFeedFormat, Config.HttpScheme, target));
        }

        MemoryUtils.FlushMemory(true);

        bool allSucceeded = true;
        foreach (BatchResult f in results)
        {
            if (f.Code != 200 && f.Code != 201)
            {
                allSucceeded = false;
                break;
            }
        }

        // The returned ids are the items that need another attempt. Their entries from this batch
        // are sent again.
        List<string> retryIds = ItemResultsHelper.ProcessResults(Config, dbAccess, statistics, results, MessageType.Contact, ContextName);
        if (retryIds.Count > 0)
        {
            // With GMailRetryCount 3, a batch that needs retries while RetryAttempt is 3 or more
            // throws instead of retrying.
            if (RetryAttempt > Config.GMailRetryCount - 1)
            {
                Log.Warn(StringResolver.GetString(1459999492));
                throw new BatchException(string.Format(StringResolver.GetString(1459999471), Array.Empty<object>()));
            }

            return RetryFailed(retryIds, entries, dbAccess, statistics, target, importDirectory);
        }

        // Reset after an attempt with nothing left to retry, so the next batch starts counting
        // from 1.
        RetryAttempt = 1;
        return allSucceeded;
    }

    /// <summary>
    /// Deletes every group membership row for this context, not only the rows LoadGroupMembers read
    /// with the false flag.
    /// </summary>
    private void DeleteLocalGroupMembers()
    {
        TableEntry[] entries = groupMemberDb.GetEntries(StringResolver.GetString(1460000023), ContextName);
        foreach (TableEntry tableEntry in entries)
        {
            groupMemberDb.Delete(tableEntry.Id);
        }
    }
}
