/*
 * Pushes locally stored contacts for one user into Google through the People API wrapper. It works
 * either as the user's own contacts or, in directory mode, as shared contacts matched against
 * domain profiles. ImportContacts loads the existing Google records, builds a GoogleContact with
 * an insert, update, delete or no-action operation for each stored contact of the requested type,
 * and sends them in batches through processBatch, which retries failed ids. For user contacts,
 * group memberships from the local table are turned into Google contact group resource names
 * through groupMapping and membershipMapping, which must be filled before contacts are built. When
 * every batch succeeds and local data is not retained, the stored membership rows are deleted.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
using mireza.Migration.Google.PeopleApi;
using Google.Apis.PeopleService.v1.Data;
using Google.GData.Client;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 
/// Imports local Contacts/Persons into the Google Workspace for a specified user.
/// 
/// Creates, updates or deletes Google Contacts/Persons in the Google Workspace via the People API.
/// 
/// </summary>
internal sealed class GoogleContactImporter : GMailRequestBase
{
    /// <summary>
    /// Maps a lookup key to a (group resource name, group display name) pair. The key is the
    /// display name for system groups and the stored mapping id for custom groups, as filled by
    /// retrieveContactGroups.
    /// </summary>
    private Dictionary<string, KeyValuePair<string, string>> groupMapping = new Dictionary<string, KeyValuePair<string, string>>();
    /// <summary>
    /// Maps a member id to the ids of the groups it belongs to, with no repeated group id per
    /// member. Entries build up across calls and are never cleared.
    /// </summary>
    private Dictionary<string, List<string>> membershipMapping = new Dictionary<string, List<string>>();
    /// <summary>
    /// Table access for InternalGroupMember rows. removeGroupMemberships deletes through this
    /// instance, not through the contact table opened in ImportContacts.
    /// </summary>
    private IDbAccess tableAccess;
    private string userEmail;
    private static Logger log = LogManager.GetLogger(nameof(GoogleContactImporter));
    /// <summary>
    /// Display name of the system group that GetContactGroupsForMember adds for every member when
    /// UseMyContacts is set.
    /// </summary>
    private static string myContactsSystemGroupPath = "myContacts";

    /// <summary>
    /// Sets the <see cref="UserConfiguration"/>, <see cref="Configuration"/> and <see cref="IGooglePeopleServiceWrapper"/>.
    /// </summary> 
    public GoogleContactImporter(Configuration config, UserConfiguration user, IGooglePeopleServiceWrapper peopleService) : base(config)
    {
        // Domain holds the import name and serves as the user key for every table query in this
        // class.
        Domain = user.ImportName;
        userEmail = GoogleAddressUtil.GetEmail(user, config, mireza.Migration.Core.Enums.Direction.Import);
        tableAccess = DbAccessFactory.Create(AppConfig, typeof(InternalGroupMember), Domain, true);
        this.peopleService = peopleService;
    }


    #region Private Methods
    /// <summary>
    /// Gets the user contacts as dictionary.
    /// </summary>
    /// <returns>Dictionary&lt;System.String, Person&gt;.</returns>
    private Dictionary<string, Person> getUserContactsAsDictionary()
    {
        // The dictionaries from these three helpers are looked up by internal contact id for user
        // and shared contacts, and by lower-case email for domain profiles.
        return peopleService.GetUserContactsAsDictionary(Constants.CONTACT_MASK_ALL);
    }

    /// <summary>
    /// Get all shared contacts in the Google Workspace. 
    /// </summary>
    /// <returns>Dictionary&lt;string, Person&gt;.</returns>
    private Dictionary<string, Person> getSharedContactsAsDictionary()
    {
        return peopleService.GetSharedContactsAsDictionary(Constants.CONTACT_MASK_ALL);
    }

    /// <summary>
    /// Get all domain profiles in the Google Workspace. 
    /// </summary>
    /// <returns>Dictionary&lt;string, Person&gt;.</returns>
    private Dictionary<string, Person> getDomainProfilesAsDictionary()
    {
        return peopleService.GetDomainProfilesAsDictionary(Constants.CONTACT_MASK_ALL);
    }

    
    /// <summary>
    /// Gets the members.
    /// </summary>
    public void ImportGroupMemberships()
    {
        log.Debug("+++ RetrieveMembers() +++");

        // Groups are read first so that groupMapping is ready when GetContactGroupsForMember
        // resolves the group ids collected below.
        retrieveContactGroups();

        TableEntry[] entries;
        List<InternalGroupMember> results = new List<InternalGroupMember>();
        Dictionary<string, object> keyPair = new Dictionary<string, object>();

        // Only this user's membership rows not yet marked complete are loaded, ordered by the
        // mapping id column.
        keyPair.Add(nameof(InternalGroupMember.UserId), Domain);
        keyPair.Add(nameof(InternalGroupMember.IsComplete), false);
        entries = tableAccess.GetEntriesOrdered(keyPair, Constants.MAPPING_ID_OBJECT_ID);
        results = new List<InternalGroupMember>();
        for (int i = 0; i < entries.Length; i++)
        {
            // Each row is loaded by id into a full InternalGroupMember before use.
            InternalGroupMember item = new InternalGroupMember(AppConfig, Domain);
            item.Load(entries[i].Id);
            results.Add(item);
        }

        log.Debug("--- RetrieveMembers() ---");
        // Logs one line per distinct group id and name with its member count, ordered by group id;
        // this pass changes no state.
        foreach (var g in results.GroupBy(x => new { x.GroupId, x.GroupName }).OrderBy(x => x.Key.GroupId)
            .Select(x => new { Group = x.Key, Count = x.Count() }))
        {
            log.Debug("Group Name:{0}, GroupId:{1}, Count:{2}", g.Group.GroupName, g.Group.GroupId, g.Count);
        }

        // Folds the rows into membershipMapping. For example, rows (m1,g1), (m1,g1), (m1,g2) give
        // m1 → [g1, g2], because a repeated group id is skipped.
        foreach (InternalGroupMember res in results)
        {
            if (membershipMapping.ContainsKey(res.MemberId))
            {
                if (!membershipMapping[res.MemberId].Contains(res.GroupId))
                {
                    membershipMapping[res.MemberId].Add(res.GroupId);
                    log.Trace("Added member with id:{0} to group:{1}", res.MemberId, res.GroupName);
                }
            }
            else
            {
                var groupIds = new List<string> { res.GroupId };

                membershipMapping[res.MemberId] = groupIds;
                log.Trace("Added member with id:{0} to group:{1}", res.MemberId, res.GroupName);
            }
        }
    }


    /// <summary>
    /// Cache of address book name to address book id; stays null until getMappingOfAddressBookNames
    /// first runs.
    /// </summary>
    private Dictionary<string, string> addressBookNames;
    private IGooglePeopleServiceWrapper peopleService;

    /// <summary>
    /// Gets the name of the mapping of Address Book and Global Address List Name
    /// </summary>
    /// <returns></returns>
    private Dictionary<string, string> getMappingOfAddressBookNames()
    {
        // Built once per instance, so later calls return the same dictionary and do not see
        // address books stored after the first call.
        if(addressBookNames == null)
        { 
            addressBookNames = new Dictionary<string, string>();

            TableEntry[] addressBooks = DbAccessFactory.Create(AppConfig, typeof(InternalAddressBook), Domain, true).GetEntries(nameof(InternalContact.UserId), Domain);
            for (int i = 0; i < addressBooks.Length; i++)
            {
                InternalAddressBook ab = new InternalAddressBook(AppConfig, Domain);
                ab.Load(addressBooks[i].Id);
                // The system address book is left out, so its contacts never get an address book
                // group. Dictionary.Add throws if two address books share a name.
                if (ab.Name != Constants.SYSTEM_ADDRESS_BOOK_NAME) // skip Global Address List
                {
                    addressBookNames.Add(ab.Name, ab.Id);
                }
            }
        }
        return addressBookNames;
    }

    /// <summary>
    /// Loads the custom user contact groups into the groupMapping dictionary.
    /// </summary>
    private void retrieveContactGroups()
    {
        // Reads every contact group from Google on each call and adds to groupMapping without
        // clearing it; a later group with the same key overwrites an earlier one.
        List<ContactGroup> groups = peopleService.GetContactGroups();
        log.Debug("--- retrieveContactGroups() ---");
        foreach (ContactGroup group in groups)
        {
            log.Trace("Found group:{0}", group.Name);

            string groupResourceName;
            groupResourceName = group.ResourceName;

            // System groups are keyed by display name, which is how GetContactGroupsForMember
            // finds the myContacts group.
            if(group.GroupType == PersonContactGroupTypes.SYSTEM_CONTACT_GROUP.ToString())
            {
                // use a fixed path only for System Contact Groups
                log.Trace("Found system contact group:{0} with resourceName:{1}", group.Name, groupResourceName);
                groupMapping[group.Name] = new KeyValuePair<string, string>(groupResourceName, group.Name);
                continue;
            }

            // use the mapping id from mapped mail directory, if one exists
            if (group.ClientData != null && group.ClientData.Any())
            {
                // Custom groups are keyed by the mapping id stored in their client data. A group
                // without that entry, or with an empty value, is not added and cannot be resolved
                // later.
                GroupClientData data = group.ClientData.FirstOrDefault(x => x.Key == Constants.MAPPING_ID_OBJECT_ID);
                if (data != null && !string.IsNullOrEmpty(data.Value))
                {
                    log.Trace("Found group:{0} ({1}) with mapping id:{2}", group.ResourceName, group.Name, data.Value);
                    groupMapping[data.Value] = new KeyValuePair<string, string>(groupResourceName, group.Name);
                }
            }
            else
            {
                log.Trace("Found group:{0}", group.Name);
            }
        }
    }


    /// <summary>
    /// Gets a list of all contact group ids for user.
    /// </summary>
    /// <param name="guid">The unique global identifier.</param>
    /// <param name="addressBook"></param>
    /// <returns>List&lt;System.String&gt;.</returns>
    public List<string> GetContactGroupsForMember(string guid, string addressBook)
    {
        // Resolves a member's groups in three steps: stored memberships through groupMapping, then
        // the myContacts system group, then the group of the contact's address book. Returns an
        // empty list when none apply.
        List<string> result = new List<string>();
        if (membershipMapping.ContainsKey(guid))
        {
            var groupIds = membershipMapping[guid];

            for (int i = 0; i < groupIds.Count; i++)
            {
                var id = groupIds[i];
                string groupId = string.Empty;
                string groupName = string.Empty;
                // An id missing from groupMapping is logged as an error and skipped, so the
                // contact is still sent with its other groups.
                if(groupMapping.ContainsKey(id))
                {
                    groupId = groupMapping[id].Key;
                    groupName = groupMapping[id].Value;
                }
                if (!string.IsNullOrEmpty(groupId))
                {
                    result.Add(groupId);
                    log.Trace("Memberid:{0} Member of GroupName:{1} GroupId:{2}", guid, groupName, groupId);
                }
                else
                {
                    log.Error("Group not found for id:{1} of list:{0}", guid, id);
                }
            }
        }

        // The resource name is built from the fixed path, not read from groupMapping; it is added
        // whenever a system group named myContacts was found.
        if (AppConfig.UseMyContacts && groupMapping.ContainsKey(myContactsSystemGroupPath))
        {
            result.Add("contactGroups/" + myContactsSystemGroupPath);
        }

        if (AppConfig.CreateAddressBookGroups && UseAddressBookGroup(addressBook))
        {
            // Lookup chain: address book name → cached address book id → groupMapping entry for
            // that id → group resource name. UseAddressBookGroup has already checked each step, so
            // none of these lookups throws.
            var addressBookGroupId = groupMapping[getMappingOfAddressBookNames()[addressBook]].Key;

            log.Trace("Memberid:{0} of AddressBookGroupName:{1} AddressBookGroupId:{2}", guid, addressBook, addressBookGroupId);
            result.Add(addressBookGroupId);
        }

        // Distinct drops repeats, e.g. when the address book group is also a stored membership.
        return result.Distinct().ToList();
    }

    #endregion

    /// <summary>
    /// Determines whether [is use address book groups] [the specified groups].
    /// </summary>
    /// <param name="addressBook">The address book.</param>
    /// <returns><c>true</c> if [is use address book groups] [the specified address book]; otherwise, <c>false</c>.</returns>
    private bool UseAddressBookGroup(string addressBook)
    {
        // True only for a non-empty name that has a cached address book id, which in turn has a
        // mapped Google group.
        return !string.IsNullOrEmpty(addressBook) &&
            getMappingOfAddressBookNames().ContainsKey(addressBook) &&
            groupMapping.ContainsKey(getMappingOfAddressBookNames()[addressBook]);
    }

    /// <summary>
    /// Determines whether [is valid] [the specified google contact].
    /// </summary>
    /// <param name="googleContact">The google contact.</param>
    /// <returns><c>true</c> if [is valid] [the specified google contact]; otherwise, <c>false</c>.</returns>
    private bool isValid(GoogleContact googleContact)
    {
        // A contact is usable only with a non-null Entry, the Person sent to the API.
        if (null == googleContact  || null == googleContact.Entry)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Create Google Contacts/Persons for the specified user. If any exist already, 
    /// these are updated instead of created.     
    /// </summary>
    /// <param name="contactResults">The Import Results Object representing this import.</param>
    /// <param name="type">The of Contacts to define. If no value is supplied then Contacts and
    /// Shared Contact Directory Entries are created. The type defines if the Contacts are Google Contacts
    /// or a Shared Contact.
    /// </param>
    public void ImportContacts(IUserStatistics contactResults, InternalContact.ContactType type, bool directory)
    {
        log.Debug("+++ ImportContacts() +++");
        
        Dictionary<string, Person> contactsProfiles = null;
        Dictionary<string, Person> sharedContactsProfiles = null;
        Dictionary<string, Person> domainProfiles = null;

        // Directory mode needs shared contacts and domain profiles. User mode must resolve
        // memberships before any contact is built, because getGoogleContact attaches groups.
        if (directory)
        {
            sharedContactsProfiles = getSharedContactsAsDictionary();
            domainProfiles = getDomainProfilesAsDictionary();
        }
        else
        {
            ImportGroupMemberships();
            contactsProfiles = getUserContactsAsDictionary();
        }

        TableEntry[] tableEntries;
        // This local access object reads and updates contact rows. It hides the group-member field
        // that removeGroupMemberships uses.
        var tableAccess = DbAccessFactory.Create(AppConfig, typeof(InternalContact), Domain, true);

        tableEntries = tableAccess.GetEntries(nameof(InternalContact.UserId), Domain);
        List<GoogleContact> batch = new List<GoogleContact>();
        bool batchResult = true;
        for (int i = 0; i < tableEntries.Length; i++)
        {
            // The stop flag is checked before every row, so a stop ends the run with an exception
            // and leaves the current batch unsent.
            if (Controller.Stop) throw new GoogleImporterException("Process stopped by user");
            InternalContact internalContact = new InternalContact(AppConfig, Domain);
            // Rows that fail to load or belong to another contact type are skipped and add nothing
            // to a batch.
            if (internalContact.Load(tableEntries[i].Id) && internalContact.Type == (int)type)
            {
                if (directory)
                {
                    // In directory mode one stored contact can produce up to two Google
                    // operations, a domain profile update and a shared contact change, and both go
                    // into the same batch.
                    var googleContacts = syncWithDomain(sharedContactsProfiles, domainProfiles, internalContact);
                    if (googleContacts != null)
                    {
                        foreach (var googleContact in googleContacts)
                        {
                            if(isValid(googleContact))
                            {
                                batch.Add(googleContact);
                            }
                        }
                    }
                }
                else
                {
                    GoogleContact googleContact = getGoogleContact(contactsProfiles, internalContact);

                    if (isValid(googleContact))
                    {
                        log.Trace("Add GoogleContact with email address:{0}", internalContact.EmailAddress);
                        batch.Add(googleContact);
                    }
                    else 
                    { 
                        log.Trace("Invalid GoogleContact with email address:{0}", internalContact.EmailAddress);
                    }
                }

                // The batch is sent as soon as its size equals GMailMaxBatchCount or 100. The
                // target is the shared domain in directory mode and the user's address otherwise.
                if ((batch.Count == AppConfig.GMailMaxBatchCount) || ( batch.Count == 100))
                {
                    // &= keeps the overall result false once any batch has failed.
                    batchResult &= processBatch(batch.ToArray(), tableAccess, contactResults, directory ? AppConfig.GMailDomain : userEmail, directory);
                    batch = new List<GoogleContact>();
                }

            }
        }

        // Sends the partial last batch; for example, 250 user contacts with a limit of 100 go out
        // as 100, 100 and 50.
        if (batch.Count > 0)
        {
            // process remaining contacts
            batchResult &= processBatch(batch.ToArray(), tableAccess, contactResults, directory ? AppConfig.GMailDomain : userEmail, directory);
        }

        // The results of all batches decide cleanup; an earlier failed batch blocks removal even
        // when later ones succeed.
        if (batchResult)
        {
            // Membership rows are deleted only when RetainLocalData is off and every batch
            // reported success.
            if (!AppConfig.RetainLocalData)
            {
                // remove remaining group memberships
                removeGroupMemberships();
            }
        }
    }

    private GoogleContact getGoogleContact(Dictionary<string, Person> contactsProfiles, InternalContact internalContact)
    {
        GoogleContact result;

        // A match by internal id means the person already exists in Google. The hash of its
        // current data is compared with the stored MD5Hash to choose between no action and update;
        // a null hash always gives an update.
        if (contactsProfiles.ContainsKey(internalContact.Id))
        {
            Person person = contactsProfiles[internalContact.Id];
            string hash = GoogleContact.GetContactHash(person);

            result = GoogleContact.CreateContact(AppConfig, internalContact, person);
            if (hash != null && hash.Equals(internalContact.MD5Hash))
            {
                result.Operation = (int)Operations.OpMode.NO_ACTION;
                log.Debug("Person with email {0} exists. No update required", internalContact.EmailAddress);
            }
            else
            {
                result.Operation = (int)Operations.OpMode.UPDATE;
                log.Debug("Person with email {0} exists. Will be updated", internalContact.EmailAddress);
            }
        }
        else
        {
            // No existing person for this id, so a new one is built for insertion.
            result = GoogleContact.CreateContact(AppConfig, internalContact);
            result.Operation = (int)Operations.OpMode.INSERT;
            log.Debug("Person with email {0} does not exist. Will be inserted", internalContact.EmailAddress);
        }

        // Groups are attached for every operation, including no action.
        result.AddGroupMembership(GetContactGroupsForMember(result.Guid, internalContact.AddressBook));

        return result;
    }


    /// <summary>
    /// Sync contacts between Shared Contacts and Domain Directory
    /// </summary>
    /// <param name="sharedContactsProfiles"></param>
    /// <param name="domainProfiles"></param>
    /// <param name="internalContact"></param>
    /// <returns></returns>
    private List<GoogleContact> syncWithDomain(Dictionary<string, Person> sharedContactsProfiles, Dictionary<string, Person> domainProfiles, InternalContact internalContact)
    {
        log.Trace("+++ createGoogleContactForDomain() +++");
        GoogleContact googleContact;
        List<GoogleContact> result = new List<GoogleContact>();

        // Start with 'Domain Profiles' sync direction
        // this is ensure the that if the same contact is in both domain and shared it will eventually be deleted from shared
        if (AppConfig.SystemAddressBookSyncType == SystemAddressBookSyncType.Both ||
            AppConfig.SystemAddressBookSyncType == SystemAddressBookSyncType.Profiles)
        {
            log.Trace("Checking Domain Profiles for email:{0}", internalContact.EmailAddress);
            // Domain profiles are keyed by lower-case email, so the stored address is lower-cased
            // before lookup. A contact without an email never matches a profile.
            if (!string.IsNullOrEmpty(internalContact.EmailAddress))
            {
                var emailLowerCase = internalContact.EmailAddress.ToLowerInvariant();
                if (domainProfiles.ContainsKey(emailLowerCase))
                {
                    log.Trace("Found Domain Profile for email:{0}", internalContact.EmailAddress);
                    Person Profile = domainProfiles[emailLowerCase];
                    googleContact = GoogleContact.CreateContact(AppConfig, internalContact, Profile);
                    // A matching profile is updated, and the stored contact is marked for
                    // deletion. The shared-contact step below then removes its shared copy or
                    // skips creating one.
                    googleContact.Operation = (int)Operations.OpMode.UPDATE;

                    // remove it from Google Shared Contacts (later)
                    internalContact.Operation = (int)Operations.OpMode.DELETE;

                    result.Add(googleContact);
                }
            }
        }

        if (AppConfig.SystemAddressBookSyncType == SystemAddressBookSyncType.Both ||
            AppConfig.SystemAddressBookSyncType == SystemAddressBookSyncType.SharedContacts)
        {
            log.Trace("Checking Shared Contacts for email:{0}", internalContact.EmailAddress);
            googleContact = null;
            // Shared contacts are keyed by internal id. An existing one becomes delete, no action
            // or update, in that order of priority; a missing one is inserted unless the contact
            // is marked for deletion. For example, with sync type Both, a contact whose email
            // matches a profile and which has a shared copy yields [profile UPDATE, shared
            // DELETE].
            if (sharedContactsProfiles.ContainsKey(internalContact.Id))
            {
                log.Trace("Found Shared Contact for email:{0}", internalContact.EmailAddress);
                Person person = sharedContactsProfiles[internalContact.Id];
                string hash = GoogleContact.GetContactHash(person);
                bool hasNoChanges = false;
                if (hash != null && hash.Equals(internalContact.MD5Hash))
                {
                    hasNoChanges = true;
                }

                googleContact = getGoogleContact(internalContact, person);

                if (internalContact.Operation == (int)Operations.OpMode.DELETE)
                {
                    googleContact.Operation = (int)Operations.OpMode.DELETE;
                }
                else if (hasNoChanges)
                {
                    googleContact.Operation = (int)Operations.OpMode.NO_ACTION;
                }
                else
                {
                    googleContact.Operation = (int)Operations.OpMode.UPDATE;
                }
            }
            else if (internalContact.Operation != (int)Operations.OpMode.DELETE)
            {
                googleContact = GoogleContact.CreateContact(AppConfig, internalContact);
                googleContact.Operation = (int)Operations.OpMode.INSERT;
            }
            if (googleContact != null)
            {
                result.Add(googleContact);
            }
        }
        return result;
    }

    /// <summary>
    /// Creates a Google contact from the internal contact and the existing person.
    /// </summary>
    /// <param name="internalContact">The internal contact.</param>
    /// <param name="person">The existing person.</param>
    /// <returns>GoogleContact.</returns>
    private GoogleContact getGoogleContact(InternalContact internalContact, Person person)
    {
        // Builds the contact on top of the existing person; the caller sets the operation
        // afterwards.
        return GoogleContact.CreateContact(AppConfig, internalContact, person);
    }

    /// <summary>
    /// Creates, updates or deletes the contacts one by one.
    /// </summary>
    /// <param name="contacts">The Contacts we need to create/update.</param>
    /// <param name="directory">Whether the shared contacts are processed.</param>
    /// <returns>List&lt;BatchResult&gt;.</returns>
    private List<BatchResult> updateGoogleContactEntries(GoogleContact[] contacts, bool directory)
    {
        BatchResult batchResult;
        List<BatchResult> result = new List<BatchResult>();

        // Sends each contact in its own API call and records one BatchResult per contact. Each
        // result starts as OK with the contact guid.
        foreach (GoogleContact contact in contacts)
        {
            batchResult = new BatchResult()
            {
                Id = contact.Guid,
                Code = (int)System.Net.HttpStatusCode.OK,
            };
            try
            {
                // Deletes are issued only in directory mode.
                if (directory && contact.Operation == (int)Operations.OpMode.DELETE)
                {
                    peopleService.DeleteContact(contact.Entry.ResourceName);
                    batchResult.Reason = Constants.BATCH_OP_DELETE;
                }
                if (contact.Operation == (int)Operations.OpMode.INSERT)
                {
                    peopleService.CreateContact(contact.Entry);
                    batchResult.Reason = Constants.BATCH_OP_CREATE;
                }
                else if (contact.Operation == (int)Operations.OpMode.UPDATE)
                {
                    peopleService.UpdateContact(contact.Entry, contact.UpdateFieldsMask);
                    batchResult.Reason = Constants.BATCH_OP_UPDATE;
                }
                else if (contact.Operation == (int)Operations.OpMode.NO_ACTION)
                {
                    // No-action results carry Created, which processBatch also counts as success.
                    batchResult.Reason = Constants.BATCH_OP_NO_ACTION;
                    batchResult.Code = (int)System.Net.HttpStatusCode.Created;
                }
            }
            catch (GDataRequestException e)
            {
                // A request exception with an inner exception is parsed from its response text,
                // falling back to InternalServerError with the message. The guid is set again so
                // the result maps back to its row. Exceptions of other types are not caught here
                // and leave the loop.
                if (e.InnerException != null)
                {
                    batchResult = ParseBatchResult(e.InnerException.Message, e.ResponseString);
                    if (batchResult == null)
                    {
                        batchResult = new BatchResult()
                        {
                            Code = (int)System.Net.HttpStatusCode.InternalServerError,
                            Reason = e.Message,
                        };
                    }
                    batchResult.Id = contact.Guid;
                }
                else
                {
                    batchResult.Code = (int)System.Net.HttpStatusCode.InternalServerError;
                    batchResult.Reason = e.Message;
                }
            }
            result.Add(batchResult);
        }
        return result;
    }

    /// <summary>
    /// Processes the batch.
    /// </summary>
    /// <param name="contacts">The Contacts we need to create/update.</param>
    /// <param name="tableAccess">The database access object.</param>
    /// <param name="contactResults">The result.</param>
    /// <param name="type">The type.</param>
    /// <param name="userEmail">The user email.</param>
    /// <exception cref="GoogleImporterException">Process stopped by user</exception>
    private bool processBatch(GoogleContact[] contacts, IDbAccess tableAccess, IUserStatistics contactResults, string userEmail, bool directory)
    {
        List<BatchResult> batchResponse = new List<BatchResult>();

        // Directory mode sends item by item; user mode splits the batch by operation and uses the
        // wrapper's batch calls.
        if (directory) // import from domain into shared contacts
        {
            log.Debug("Creating/updating Google Contacts : {0}", contacts.Length);
            batchResponse = updateGoogleContactEntries(contacts, directory);
        }
        else
        {
            log.Debug("+++ Process Google Contact Batch : {0}", contacts.Length);

            // These are lazy queries: each is enumerated by Any and again by the batch call.
            var contactsToCreate = contacts.Where(x => x.Operation == (int)Operations.OpMode.INSERT).Select(x => x.Entry);

            var contactsToUpdate = contacts.Where(x => x.Operation == (int)Operations.OpMode.UPDATE).Select(x => x.Entry);

            var contactsToDelete = contacts.Where(x => x.Operation == (int)Operations.OpMode.DELETE).Select(x => x.Entry.ResourceName);

            var noActions = contacts.Where(x => x.Operation == (int)Operations.OpMode.NO_ACTION).Select(x => x.Guid);

            if (contactsToCreate.Any())
            {
                var contactsCreateResult = peopleService.BatchCreateContacts(contactsToCreate);
                batchResponse.AddRange(contactsCreateResult);
            }

            if (contactsToUpdate.Any())
            {
                var contactsUpdateResult = peopleService.BatchUpdateContacts(contactsToUpdate);
                batchResponse.AddRange(contactsUpdateResult);
            }


            if (contactsToDelete.Any())
            {
                peopleService.BatchDeleteContacts(contactsToDelete);
                // A delete gets a built OK result per contact, because the delete call's return
                // value is not used here.
                foreach (string guid in contacts.Where(x => x.Operation == (int)Operations.OpMode.DELETE).Select(x => x.Guid))
                {
                    batchResponse.Add(new BatchResult()
                    {
                        Id = guid,
                        Code = (int)System.Net.HttpStatusCode.OK,
                        Reason = Constants.BATCH_OP_DELETE,
                    });
                }
            }

            foreach (string guid in noActions)
            {
                batchResponse.Add(new BatchResult()
                {
                    Id = guid,
                    Code = (int)System.Net.HttpStatusCode.Created,
                    Reason = Constants.BATCH_OP_NO_ACTION,
                });

            }
        }

        MemoryUtils.FlushMemory(true);

        // result stays true only when every response code is OK or Created.
        bool result = true;
        foreach (BatchResult res in batchResponse)
        {
            if (res.Code != (int)System.Net.HttpStatusCode.OK && res.Code != (int)System.Net.HttpStatusCode.Created)
            {
                result = false;
                break;
            }
        }

        // ProcessResults records the outcome for the rows and returns the guids to retry. A
        // non-empty list starts a retry of just those contacts.
        List<string> categoryCategoryGuids = ItemResultsHelper.ProcessResults(AppConfig, tableAccess, contactResults,
                           batchResponse.ToArray(), MessageType.Contact, Domain);

        if (categoryCategoryGuids.Count > 0)
        {
            // For example, with GMailRetryCount 3 the import aborts with an exception once Attempt
            // reaches 3. Otherwise it waits and recurses, and the last attempt's return value
            // becomes this batch's result.
            if (Attempt > AppConfig.GMailRetryCount -1)
            {
                log.Warn("Contacts are failed to import.");
                throw new GoogleImporterException(string.Format("Failed to complete import after retrying."));
            }
            else
            {
                WaitBeforeRetry();
                return processBatch(contacts.Where(x => categoryCategoryGuids.Contains(x.Guid)).ToArray(), tableAccess, contactResults, userEmail, directory);
            }
        }
        else
        {
            // Attempt goes back to 1 after a batch with nothing left to retry, so each batch
            // starts its retries from the first attempt.
            Attempt = 1;
            return result;
        }
    }


    #region Clean-up

    /// <summary>
    /// Completely removes the user contact local storage information.
    /// </summary>
    private void removeGroupMemberships()
    {
        TableEntry[] tableEntries;
        // Deletes every membership row stored under this user, complete or not, through the
        // group-member table field.
        tableEntries = tableAccess.GetEntries(nameof(InternalContact.UserId), Domain);
        for (int i = 0; i < tableEntries.Length; i++)
        {
            tableAccess.Delete(tableEntries[i].Id);
        }
    }

    

    #endregion
}
