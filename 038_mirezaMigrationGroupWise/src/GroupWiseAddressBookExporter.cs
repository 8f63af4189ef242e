/*
 * Copies the entries of one GroupWise address book into the migration's internal contact and group
 * store for one user. ProcessAddressBook walks the COM entry collection in either a contact pass
 * or a group pass and hands each matching entry to ProcessAddressBookEntry. That method derives an
 * id, skips entries already migrated or already seen in this run, then builds and saves an
 * InternalContact or InternalGroup together with an item result and statistics. The contact and
 * group id sets come from the caller and grow across address books; a group member resolves by id
 * only if its contact id is already in the set, so running the contact pass first lets members
 * match directly. For the system address book, MarkSystemAddressBookOperations compares this run's
 * contact ids with those stored by the previous run, marks each contact New, Update or Delete, and
 * then replaces the stored ids. COM objects read from GroupWise are released in finally blocks as
 * soon as each step is done with them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using Interop.GroupwareTypeLibrary;
using NLog;
using static mireza.Migration.GroupWise.GroupWiseItemExporter;

namespace mireza.Migration.GroupWise
{
    internal class GroupWiseAddressBookExporter : ItemExporterBase
    {
        /// <summary>
        /// One named logger shared by every instance of the exporter.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GroupWiseAddressBookExporter");

        /// <summary>
        /// Used only by GetLastError, which reads the account's error property to enrich failure
        /// reasons.
        /// </summary>
        private Account8 _account;
        /// <summary>
        /// The GroupWise address book being exported; its Subtype, ObjType and Name decide the
        /// stored book name, the primary and system flags, frequent-contact filtering and the text
        /// appended to contact comments.
        /// </summary>
        private AddressBook _addressBook;
        /// <summary>
        /// Set when ObjType is the system address book type; system contacts then get one primary
        /// address with a duplicate-email check instead of IM addresses plus every address on the
        /// entry.
        /// </summary>
        private bool _isSystemAddressBook;
        /// <summary>
        /// Ids of contacts handled in this run, supplied by the caller. A false result from Add
        /// makes an entry be skipped, ProcessContact removes the ids of excluded frequent contacts,
        /// group member lookup checks it, and MarkSystemAddressBookOperations treats its keys as
        /// this run's ids.
        /// </summary>
        private readonly HybridSet<string> _exportedContactIds;
        /// <summary>
        /// Ids of groups handled in this run, supplied by the caller; a false result from Add makes
        /// a group entry be skipped.
        /// </summary>
        private readonly HybridSet<string> _exportedGroupIds;
        /// <summary>
        /// When true, excluded sync addresses are honoured, ids carry no user suffix, migration
        /// history is ignored for address book entries, and groups and group memberships are not
        /// saved.
        /// </summary>
        private bool _processSystemAddressBook;
        /// <summary>
        /// Name written to every contact and group: the public subtype maps to the fixed main
        /// contacts folder name, any other book keeps its GroupWise name.
        /// </summary>
        private string _addressBookName;
        /// <summary>
        /// Assigned only in the contact pass of ProcessAddressBook, for books that are neither
        /// primary nor system and only when CreateAddressBookGroups is on; null otherwise.
        /// </summary>
        private InternalGroup _addressBookGroup;
        /// <summary>
        /// True only for the public subtype; such a book gets no per-book contact group.
        /// </summary>
        private bool _isPrimaryAddressBook;
        /// <summary>
        /// Write-only switch; it must be set before ProcessAddressBook runs, because GetContactId
        /// uses it to decide whether ids carry the user id suffix.
        /// </summary>
        public bool ProcessSystemAddressBook { set { _processSystemAddressBook = value; } }

        /// <summary>
        /// Lowercased, trimmed addresses already given to a system address book contact by this
        /// instance; CheckContactAdded scans it to keep one contact per address.
        /// </summary>
        private List<string> _emailAddresses = new List<string>();

        /// <summary>
        /// Stores the collaborators and works out the book name and flags from the address book's
        /// Subtype and ObjType; the two flags are set independently, so a book can be both primary
        /// and system.
        /// </summary>
        public GroupWiseAddressBookExporter(Configuration configuration, Account8 account, AddressBook addressBook, UserConfiguration user, HybridSet<string> exportedContactIds, HybridSet<string> exportedGroupIds)
            : base(configuration)
        {
            _account = account;
            _addressBook = addressBook;
            // A public-subtype book is the user's main book, so its contacts go to the fixed main
            // contacts name rather than the GroupWise book name.
            if (_addressBook.Subtype == AddressBookSubtypeConstants.AddressBookSubtypePUBLIC)
            {
                _addressBookName = "%%MAIN_CONTACTS_FOLDER%%";
                _isPrimaryAddressBook = true;
            }
            else
            {
                _addressBookName = _addressBook.Name;
            }
            _user = user;
            // The user's import name is the owner key for everything saved and, outside system
            // processing, the suffix appended to each contact and group id.
            _userId = _user.ImportName;
            _exportedContactIds = exportedContactIds;
            _exportedGroupIds = exportedGroupIds;
            if (_addressBook.ObjType == AddressBookTypeConstants.ADDRESSBOOK_SYSTEM)
            {
                _isSystemAddressBook = true;
            }
        }

        /// <summary>
        /// Reads the ids written by WriteAddressBookSyncIds on the previous run. They are stored
        /// under the configured GroupWise user name rather than the user being migrated, so the
        /// list does not depend on which user is processed; any error is logged and rethrown, which
        /// aborts MarkSystemAddressBookOperations.
        /// </summary>
        private List<string> GetLastRunProcessedIds()
        {
            var returnList = new List<string>();
            try
            {
                foreach (var item in DbAccessFactory.Create(_configuration, typeof(InternalSystemAddressBookContact), _configuration.GroupwiseUserName, true, false, false).GetAllEntries())
                {
                    returnList.Add(item.Id);
                }

                return returnList;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error getting last run of system address book ids. Message was: {ExMessage}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Must run after the contact pass over the system book has filled _exportedContactIds. For
        /// example, if the last run stored A and B and this run exported B and C, then A is marked
        /// Delete, B Update, and C New when its contact record exists, after which the stored ids
        /// become B and C. Ids without a contact record are left unmarked.
        /// </summary>
        public void MarkSystemAddressBookOperations()
        {
            _logger.Debug("Marking system address book operations.");
            try
            {
                var lastRunIds = GetLastRunProcessedIds();
                _logger.Debug("Got {LastRunIdsCount} Ids from last processed run. Checking for updates.", lastRunIds.Count);

                foreach (string lastRunId in lastRunIds)
                {
                    // A contact with only its Id set is enough for Exists, which checks the store
                    // by that id.
                    var contact = new InternalContact(_configuration, _userId)
                    {
                        Id = lastRunId
                    };
                    if (contact.Exists())
                    {
                        //This id was found in last run and also in this run so mark for Update
                        if (_exportedContactIds.Contains(lastRunId))
                        {
                            _logger.Debug("Last run contact {LastRunId} found in this run, marking for Update.", lastRunId);
                            // The Update path loads the stored record before changing its
                            // Operation, while the Delete path saves the id-only object with
                            // Delete set and no Load.
                            contact.Load(lastRunId);
                            contact.UserId = _userId;
                            contact.Operation = (int)InternalContact.ContactOperation.Update;
                            contact.Save(true);
                        }
                        else
                        {
                            //This contact was found in last run but not in this one, so mark for Delete
                            _logger.Debug("Last run contact {LastRunId} not found in this run, marking for Delete.", lastRunId);
                            contact.UserId = _userId;
                            contact.Operation = (int)InternalContact.ContactOperation.Delete;
                            contact.Save(true);
                        }
                    }
                    else
                    {
                        // An id remembered from the last run that has no contact record is logged
                        // and left alone.
                        _logger.Debug("Last run contact {LastRunId} does not exist.", lastRunId);
                    }
                }

                //Check for new Ids in this run and mark them for New
                //_exportedContactIds is the list of exported this run from GroupWise
                _logger.Debug("Processing this run for {ExportedContactIdsKeysCount} 'New' sync items.", _exportedContactIds.Keys.Count);
                // Ids that also appeared in the last run were handled by the first loop, so this
                // loop only acts on ids that are new in this run.
                foreach (string thisRunId in _exportedContactIds.Keys)
                {
                    var contact = new InternalContact(_configuration, _userId)
                    {
                        Id = thisRunId
                    };
                    if (!lastRunIds.Contains(thisRunId))
                    {
                        _logger.Debug("Contact {ThisRunId} not found in last run, creating 'New' entry.", thisRunId);

                        //We need to check whether the contact has been processed already be checkin the contact.Exists function,
                        //if not it was skipped due to an occurring error (such as nickname size being longer than 100 chars in GroupWise)

                        //If this action previously failed we may get a success this time round, so it will be deleted
                        if (contact.Exists())
                        {
                            _logger.Debug("Contact {ThisRunId} found in database cache, marking for 'New' entry.", thisRunId);

                            contact.Load(thisRunId);
                            contact.UserId = _userId;
                            contact.Operation = (int)InternalContact.ContactOperation.New;
                            contact.Save(true);
                        }
                        else
                        {
                            _logger.Debug("Contact {ThisRunId} not found in database cache, likely skipped", thisRunId);
                        }
                    }
                }

                // Clear runs before Write so the stored set ends up holding exactly this run's
                // ids; lastRunIds was already read into memory, so the marking above is unaffected
                // by the clear.
                ClearAddressBookSyncIds();
                WriteAddressBookSyncIds();
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a failure while marking stops the caller instead of
                // leaving the stored ids half replaced without notice.
                _logger.Warn(ex, "Error processing system address book update type. Message was: {ExMessage}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Stores one record per exported id under the configured GroupWise user name, which
        /// GetLastRunProcessedIds reads back on the next run.
        /// </summary>
        private void WriteAddressBookSyncIds()
        {
            foreach (string contactId in _exportedContactIds.Keys)
            {
                var contact = new InternalSystemAddressBookContact(_configuration, _configuration.GroupwiseUserName) {Id = contactId};
                contact.Save(false);
            }
        }

        /// <summary>
        /// Removes all stored ids for the configured GroupWise user name before the new set is
        /// written.
        /// </summary>
        private void ClearAddressBookSyncIds()
        {
            DbAccessFactory.Create(_configuration, typeof(InternalSystemAddressBookContact), _configuration.GroupwiseUserName, true, false, false).Clear();
        }

        /// <summary>
        /// Runs one of two passes over the same collection: users true handles internet address
        /// entries as contacts, users false handles group entries. Controller.Stop is checked
        /// before each entry and throws GroupWiseExporterException, which leaves through the
        /// finally blocks so both the current entry and the collection are released.
        /// </summary>
        public void ProcessAddressBook(UserStatistics statistics, bool users)
        {
            _logger.Debug("Processing address book {AddressBookName}, {Users}", _addressBook.Name, users ? "for users" : "for groups");

            AddressBookEntries addressBookEntries = null;
            try
            {
                // Read once and released in the outer finally, even when the export is stopped or
                // an entry throws.
                addressBookEntries = _addressBook.AddressBookEntries;

                if (users)
                {
                    // Save this addressbook, can be referenced by exported contacts
                    SaveAddressBook(_configuration, _userId, _addressBookName);

                    // Only secondary personal books get a contact group named after the book;
                    // contacts from the main book and from the system book are not grouped.
                    if (_configuration.CreateAddressBookGroups && !_isPrimaryAddressBook && !_isSystemAddressBook)
                    {
                        _addressBookGroup = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, statistics, _addressBookName, _userId);
                    }

                    // The COM collection is indexed from 1, so i runs from 1 to Count inclusive:
                    // with Count 3 it reads items 1, 2 and 3, and with Count 0 the loop body never
                    // runs.
                    for (int i = 1; i < addressBookEntries.Count + 1; i++) 
                    {
                        if (Controller.Stop)
                        {
                            throw new GroupWiseExporterException("Export stopped");
                        }

                        // Declared before the inner try so the finally can release it whether or
                        // not Item succeeded.
                        AddressBookEntry4 addressBookEntry = null;
                        try
                        {
                            try
                            {
                                // The cast goes through object so the conversion to
                                // AddressBookEntry4 is checked at run time; an item that cannot be
                                // read or cast is recorded as a contact export failure with no id.
                                addressBookEntry = (AddressBookEntry4)(object)addressBookEntries.Item(i);
                            }
                            catch (Exception ex)
                            {
                                // AddressBook contacts with '@remote' append to email
                                // address not supported by GroupWiseExport
                                ItemResult.RecordItemExportFailure(_configuration, null, _userId, MessageType.Contact, ex.Message, statistics, null);
                                // The continue still passes through the finally below before the
                                // next index is read.
                                continue;
                            }

                            // Only the two internet address types count as contacts here; groups
                            // and any other entry types are skipped silently in this pass.
                            if (addressBookEntry.ObjType == AddressTypeConstants.AddressInternetAddress ||
                                addressBookEntry.ObjType == AddressTypeConstants.AddressInternetAddressNoSend) // Contact
                            {
                                ProcessAddressBookEntry(addressBookEntry, statistics);
                            }
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref addressBookEntry);
                        }
                    }
                }
                else
                {
                    // Same iteration as the contact pass, but read failures are recorded as group
                    // failures and only group entries go on.
                    for (int i = 1; i < addressBookEntries.Count + 1; i++)
                    {
                        if (Controller.Stop)
                        {
                            throw new GroupWiseExporterException("Export stopped");
                        }

                        AddressBookEntry4 addressBookEntry = null;
                        try
                        {
                            try
                            {
                                addressBookEntry = (AddressBookEntry4)(object)addressBookEntries.Item(i);
                            }
                            catch (Exception ex)
                            {
                                // AddressBook groups with '@remote' append to email
                                // address not supported by GroupWiseExport
                                ItemResult.RecordItemExportFailure(_configuration, null, _userId, MessageType.Group, ex.Message, statistics, null);
                                continue;
                            }

                            // Only group entries are processed in this pass; contact entries were
                            // handled by the other pass.
                            if (addressBookEntry.ObjType == AddressTypeConstants.AddressGroup) // Group
                            {
                                ProcessAddressBookEntry(addressBookEntry, statistics);
                            }
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref addressBookEntry);
                        }
                    }
                }
            }
            finally
            {
                // Releases the collection after either pass, including when the loop exited by
                // exception.
                ComObjectReleaseUtil.Release(ref addressBookEntries);
            }
        }
        
        /// <summary>
        /// Handles one contact or group entry. In order: for the system book, excluded addresses
        /// are dropped; an entry without an id is dropped after its fields are handed to
        /// PrintFields; outside system processing, entries with migration history get an
        /// already-migrated result; ids already in this run's set return with no result. What
        /// remains is exported, and a throw from the export is caught here, recorded with code 500
        /// and not rethrown, so the caller's loop carries on.
        /// </summary>
        private void ProcessAddressBookEntry(AddressBookEntry4 addressBookEntry, UserStatistics statistics)
        {
            _logger.Debug("Processing Address Book Entry: {0}", addressBookEntry.DisplayName == null ? "Unknown" : addressBookEntry.DisplayName);

            if (_processSystemAddressBook)
            {
                //Check if contact or group is excluded from sync
                if (GetExcludeFromSync(addressBookEntry))
                {
                    _logger.Debug("Excluding address book entry as address has been specified in excluded addresses");
                    return;
                }
            }

            // The id carries the user id suffix unless the system book is being processed.
            var id = GetContactId(addressBookEntry);
            _logger.Info("Got contact ID of {Id}", id);
            if (id == null)
            {
                // No item result or statistic is recorded for an entry without an id.
                PrintFields(addressBookEntry.Fields);
                _logger.Warn("Unable to obtain unique ID, cannot process entry");
                return;
            }

            var itemResult = new ItemResultExport(_configuration, _userId)
            {
                Id = id,
                Details = $"Title: {addressBookEntry.DisplayName}",
                UserId = _userId
            };

            if (addressBookEntry.ObjType == AddressTypeConstants.AddressInternetAddress ||
                addressBookEntry.ObjType == AddressTypeConstants.AddressInternetAddressNoSend)
            {
                // Migration history is only consulted outside system processing, so system book
                // contacts are exported on every run and can be marked for sync.
                if (!_processSystemAddressBook && MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
                {
                    _logger.Debug("Item with id '{Id}' has already been migrated, skipping", id);

                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId, MessageType.Contact, true, true, "Already Migrated");
                    return;
                }

                // A false result from Add is treated as already handled in this run, and the entry
                // is dropped with no result. The id stays in the set even if the export below
                // later fails, unless ProcessContact removes it for an excluded frequent contact.
                if (!_exportedContactIds.Add(id)) 
                {
                    return;
                }

                itemResult.DetailedType = MessageType.Contact.ToString();
            }
            else if (addressBookEntry.ObjType == AddressTypeConstants.AddressGroup)
            {
                if (!_processSystemAddressBook && MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
                {
                    _logger.Debug("Item with id '{Id}' has already been migrated, skipping", id);

                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId, MessageType.Group, true, true, "Already Migrated");
                    return;
                }

                if (!_exportedGroupIds.Add(id))
                {
                    return;
                }

                itemResult.DetailedType = MessageType.Group.ToString();
            }

            try
            {
                if (addressBookEntry.ObjType == AddressTypeConstants.AddressInternetAddress ||
                    addressBookEntry.ObjType == AddressTypeConstants.AddressInternetAddressNoSend)
                {
                    // processed stays true when the contact already exists, so an existing contact
                    // is saved with code 201 and still counted as an export success.
                    var processed = true;
                    if (!ContactExists(addressBookEntry))
                    {
                        // ProcessContact returns false for an excluded frequent contact or an
                        // address that was invalid or already taken, and then neither a result nor
                        // a statistic is recorded.
                        if (!ProcessContact(addressBookEntry, InternalContact.ContactType.Personal, statistics))
                        {
                            processed = false;
                        }
                    }
                    else
                    {
                        itemResult.Code = 201;
                        itemResult.Reason = "Contact already exists";
                    }
                    if (processed)
                    {
                        itemResult.Save(true, true);
                        statistics.ContactExportSuccess++;
                    }
                }
                else if (addressBookEntry.ObjType == AddressTypeConstants.AddressGroup)
                {
                    var processed = true;
                    if (!GroupExists(addressBookEntry))
                    {
                        if (!ProcessContactGroup(
                            addressBookEntry,
                            InternalContact.ContactType.Personal,
                            statistics))
                        {
                            processed = false;
                        }
                    }
                    else
                    {
                        itemResult.Code = 201;
                        itemResult.Reason = "Group already exists";
                    }
                    // Group results and the success count are only recorded outside system
                    // processing.
                    if (!_processSystemAddressBook & processed)
                    {
                        itemResult.Save(true, true);
                        statistics.GroupExportSuccess++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Contact failures are always counted; group failures only outside system
                // processing, matching how group successes are counted.
                if (addressBookEntry.ObjType == AddressTypeConstants.AddressInternetAddress ||
                    addressBookEntry.ObjType == AddressTypeConstants.AddressInternetAddressNoSend)
                {
                    statistics.ContactExportFailure++;
                }
                else if (!_processSystemAddressBook && addressBookEntry.ObjType == AddressTypeConstants.AddressGroup)
                {
                    statistics.GroupExportFailure++;
                }
                itemResult.Code = 500;
                itemResult.Reason = ex.Message;
                
                // Other exceptions get the account's error value appended: a reason of 'Timeout'
                // with an account error of 'E1' becomes 'Timeout Code: E1'; an empty error value
                // leaves the reason as it was.
                if (!(ex is NullReferenceException))
                {
                    var lastError = GetLastError();
                    if (!String.IsNullOrEmpty(lastError))
                    {
                        itemResult.Reason += " Code: " + lastError;
                    }
                }

                // The failed item still gets a saved result with code 500, and the exception is
                // not rethrown.
                itemResult.Save(true, true);
                _logger.Warn(ex,"Message ID: {Id}. Exception processing contact or group, will be skipped", id);
            }
        }

        /// <summary>
        /// Exports a group member that was not found among this run's contacts; it is reached from
        /// GetGroupMemberContactId when ExportAllGroupMembers is on. Unlike the entry overload, the
        /// history check always applies, only the AddressInternetAddress type is exported, and a
        /// member of any other type passes the checks and then returns without saving anything.
        /// </summary>
        private void ProcessAddressBookEntry(GroupMember groupMember, UserStatistics statistics)
        {
            _logger.Debug("Processing GroupMember Entry: {0}", groupMember.DisplayName == null ? "Unknown" : groupMember.DisplayName);

            if (_processSystemAddressBook)
            {
                //Check if contact is excluded from sync
                if (GetExcludeFromSync(groupMember))
                {
                    _logger.Debug("Excluding address book entry as address has been specified in excluded addresses");
                    return;
                }
            }

            var id = GetContactId(groupMember);
            if (id == null)
            {
                PrintFields(groupMember.Fields);
                _logger.Warn("Unable to obtain unique ID, cannot process entry");
                return;
            }

            // Runs before the item result is built and regardless of _processSystemAddressBook, so
            // a member that was already migrated is never exported again.
            if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, id))
            {
                _logger.Debug("Item with id '{Id}' has already been migrated, skipping", id);

                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId, MessageType.Contact, true, true, "Already Migrated");
                return;
            }

            var itemResult = new ItemResultExport(_configuration, _userId)
            {
                Id = id,
                UserId = _userId,
                Details = $"Title: {groupMember.DisplayName}"
            };

            // A false result from Add means the member's contact id was already handled in this
            // run, and nothing more is done here.
            if (groupMember.ObjType == AddressTypeConstants.AddressInternetAddress)
            {
                if (!_exportedContactIds.Add(id))
                {
                    return;
                }

                itemResult.DetailedType = MessageType.Contact.ToString();
            }

            try
            {
                if (groupMember.ObjType == AddressTypeConstants.AddressInternetAddress) // Contact
                {
                    var processed = true;
                    if (!ContactExists(groupMember))
                    {
                        if (!ProcessContact(groupMember, InternalContact.ContactType.Personal, statistics))
                        {
                            processed = false;
                        }
                    }
                    else
                    {
                        itemResult.Code = 201;
                        itemResult.Reason = "Contact already exists";
                    }
                    // Both a new export and an existing contact, which carries code 201, are saved
                    // and counted as a success.
                    if (processed)
                    {
                        itemResult.Save(true, true);
                        statistics.ContactExportSuccess++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only contact members are counted as failures; the result is saved with code 500
                // and the exception is not rethrown.
                if (groupMember.ObjType == AddressTypeConstants.AddressInternetAddress) // Contact
                {
                    statistics.ContactExportFailure++;
                }
                itemResult.Code = 500;
                itemResult.Reason = ex.Message;
                
                if (!(ex is NullReferenceException))
                {
                    var lastError = GetLastError();
                    if (!String.IsNullOrEmpty(lastError))
                    {
                        itemResult.Reason += " Code: " + lastError;
                    }
                }

                itemResult.Save(true, true);
                _logger.Warn(ex, "Message ID: {Id}. Exception processing GroupMember, will be skipped", id);
            }
        }

        private bool CanMigrateFrequentContact(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return true;
            }

            // Only check external contacts
            var processContact = true;
            if (_addressBook.Subtype == AddressBookSubtypeConstants.AddressBookSubtypePUBLIC)
            {   
                foreach (var excludedContact in _configuration.ExcludedFrequentContactAddresses)
                {
                    if (excludedContact.StartsWith("*"))
                    {
                        if (address.EndsWith(excludedContact.Substring(1), StringComparison.InvariantCultureIgnoreCase))
                        {
                            _logger.Debug("Frequent contact '{Address}' matches wildcard exclusion of '{ExcludedAddress}', skipping", address, excludedContact);
                            return false;
                        }
                    }
                    else
                    {
                        if (excludedContact.Equals(address, StringComparison.InvariantCultureIgnoreCase))
                        {
                            _logger.Debug("Frequent contact '{Address}' matches excluded address, skipping", address);
                            return false;
                        }
                    }
                }
            }

            return processContact;
        }

        /// <summary>
        /// Only entries of type AddressInternetAddress can be excluded; groups, no-send addresses
        /// and entries without an email address never are. The address is lowercased before the
        /// lookup, so entries stored in another case only match if the configured collection itself
        /// ignores case.
        /// </summary>
        private bool GetExcludeFromSync(AddressBookEntry4 addressBookEntry)
        {
            //Only check contacts, not groups and return if not contacts.
            if (addressBookEntry.ObjType != AddressTypeConstants.AddressInternetAddress)
            {
                return false;
            }

            var email = addressBookEntry.EmailAddress;
            if (email == null)
            {
                return false;
            }
            email = email.ToLowerInvariant();

            if (_configuration.ExcludedSyncAddresses.Contains(email))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as the entry overload, applied to a group member's type and email address.
        /// </summary>
        private bool GetExcludeFromSync(GroupMember addressBookEntry)
        {
            //Only check contacts, not groups and return if not contacts.
            if (addressBookEntry.ObjType != AddressTypeConstants.AddressInternetAddress)
            {
                return false;
            }

            var email = addressBookEntry.EmailAddress;
            if (email == null)
            {
                return false;
            }
            email = email.ToLowerInvariant();

            if (_configuration.ExcludedSyncAddresses.Contains(email))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the PABGuid, GUID and External GUID fields in that order and uses the first one
        /// that can be read; any exception, such as a field that does not exist, moves on to the
        /// next. The PABGuid value is Base64 encoded by GetAddressBookEntryId, while the other two
        /// are used as raw strings. Outside system processing the user id is appended, so with user
        /// id 'user1' a PABGuid of 'ab' gives 'YWI=user1'; returns null when all three fail.
        /// </summary>
        private string GetContactId(AddressBookEntry4 addressBookEntry)
        {
            Field id = null;
            try
            {
                id = addressBookEntry.Fields.Item("PABGuid", FieldTypeConstants.FieldTypeString);
                // The returned string is built before the finally runs, so releasing the field
                // does not affect it; a null PABGuid value gives '0' plus the suffix.
                return GetAddressBookEntryId(id.Value) + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception exception)
            {
                _logger.Debug("Unable to get PABGuid (string) for contact. {ExMessage}", exception.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref id);
            }
            
            try
            {
                id = addressBookEntry.Fields.Item("GUID", FieldTypeConstants.FieldTypeString);
                // A null GUID value throws on ToString, which is caught, and the External GUID
                // field is tried next.
                return id.Value.ToString() + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception exception)
            {
                _logger.Debug("Unable to get GUID (string) for contact. {ExMessage}", exception.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref id);
            }

            try
            {
                id = addressBookEntry.Fields.Item("External GUID", FieldTypeConstants.FieldTypeString);
                return id.Value.ToString() + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception exception)
            {
                _logger.Debug("Unable to get External GUID (string) for contact. {ExMessage}", exception.Message);
                _logger.Debug("Unable to get ID for contact, PABGuid, GUID or External GUID fields do not exist");
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref id);
            }

            return null;
        }

        /// <summary>
        /// Same lookup order and id rules as the entry overload, but the first two failures are not
        /// logged, so only a total failure shows in the log.
        /// </summary>
        private string GetContactId(GroupMember groupMember)
        {
            Field id = null;
            try
            {
                id = groupMember.Fields.Item("PABGuid", FieldTypeConstants.FieldTypeString);
                return GetAddressBookEntryId(id.Value) + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception)
            {
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref id);
            }

            try
            {
                id = groupMember.Fields.Item("GUID", FieldTypeConstants.FieldTypeString);
                return id.Value.ToString() + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception)
            {
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref id);
            }

            try
            {
                id = groupMember.Fields.Item("External GUID", FieldTypeConstants.FieldTypeString);
                return id.Value.ToString() + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception)
            {
                _logger.Debug("Unable to get ID for contact, PABGuid, GUID or External GUID fields do not exist");
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref id);
            }

            return null;
        }

        /// <summary>
        /// A nested group member is identified by the same id rule as its own group entry, so
        /// membership links to the id that ProcessContactGroup used for that group.
        /// </summary>
        private string GetGroupMemberGroupId(GroupMember groupMember)
        {
            return GetContactId(groupMember);
        }

        // Look up the contactId for the given groupMember, provide deep lookup if that contact
        // is not in our list of contacts to export
        private string GetGroupMemberContactId(GroupMember groupMember, UserStatistics statistics)
        {
            // Entry point for ProcessGroupMember; starting with extraExportMade false allows at
            // most one deep export for the member.
            return GetGroupMemberContactId(groupMember, statistics, false);
        }

        // Look up the contactId for the given groupMember, provide deep lookup if that contact
        // is not in our list of contacts to export
        private string GetGroupMemberContactId(GroupMember groupMember, UserStatistics statistics, bool extraExportMade)
        {
            // extraExportMade is only true on the call that follows a deep export, and it stops a
            // second one.
            if (extraExportMade)
            {
                _logger.Debug("Calling LocateFromEmailAddress following explicit GroupMember export");
            }
            else
            {
                _logger.Debug("Calling LocateFromEmailAddress");
            }

            var groupMemberId = GetContactId(groupMember);
            
            if (groupMemberId != null)
            {
                _logger.Debug("GroupMember contact ID is {GetContactId(groupMember)}", GetContactId(groupMember));

                // A match needs the id in this run's set and a saved contact record; an id in the
                // set whose export returned false does not match here.
                if (_exportedContactIds.Contains(groupMemberId) && ContactExists(groupMember))
                {
                    _logger.Debug("Found GroupMember from exported contacts, with ID: {Id}", groupMemberId);
                    return groupMemberId;
                }
            }

            // Contact with ID not found, try to look up based on email address alongside that ID
            if (groupMember.EmailAddress != null)
            {                
                _logger.Debug("GroupMember not found from ID, try email address");

                // The address is lowercased and trimmed the same way ProcessContact stores
                // EmailAddress, so a contact saved under another id can still be found through its
                // address.
                var emailContactId = ((new InternalContact(_configuration, _userId)).LocateFromEmailAddress(_userId, groupMember.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim()));

                if (emailContactId != null)
                {
                    _logger.Debug("GroupMember found by email address: {GroupMemberEmailAddress}", groupMember.EmailAddress);
                    return emailContactId;
                }
            }

            // Contact with ID not found, and no match on the Email Address alongside the ID
            // Optionally perform a deep lookup for the Contact's (GroupMember's) details
            if (_configuration.ExportAllGroupMembers && groupMemberId != null && !extraExportMade)
            {
                _logger.Debug("GroupMember not found from currently exported users, explicitly export this member");

                // Perform deep lookup for this contact as a GroupMember
                ProcessAddressBookEntry(groupMember, statistics);

                // Call ourselves again, now that the new contact has run through the export,
                // we should be able to get a match for this export
                return GetGroupMemberContactId(groupMember, statistics, true);
            }

            _logger.Debug("GroupMember cannot be found by any means");
            // A null result makes ProcessGroupMember skip saving the membership.
            return null;
        }

        /// <summary>
        /// Checks the store using the same id that ProcessContact would save, so the check and the
        /// save agree on the key.
        /// </summary>
        private bool ContactExists(AddressBookEntry4 addressBookEntry)
        {
            var contact = new InternalContact(_configuration, _userId) 
            {
                Id = GetContactId(addressBookEntry)                
            };
            
            return contact.Exists();
        }

        private bool ContactExists(GroupMember addressBookEntry)
        {
            var contact = new InternalContact(_configuration, _userId)
            {
                Id = GetContactId(addressBookEntry)
            };

            return contact.Exists();
        }

        private bool ProcessContact(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, UserStatistics statistics)
        {
            // Starts the retry count at zero.
            return ProcessContact(addressBookEntry, contactType, statistics, 0);
        }

        /// <summary>
        /// Builds and saves one contact from the entry. Any exception reruns the whole method with
        /// retryCount plus one, building the contact from scratch; once retryCount is above 4 the
        /// exception is rethrown, so there are at most six attempts (counts 0 to 5), and the final
        /// throw is recorded by ProcessAddressBookEntry with code 500. Returns false for an
        /// excluded frequent contact or an address that was invalid or already taken.
        /// </summary>
        private bool ProcessContact(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, UserStatistics statistics, int retryCount)
        {
            try
            {
                _logger.Debug("Processing contact: {0}", addressBookEntry.DisplayName == null ? "Unknown" : addressBookEntry.DisplayName);

                var contact = new InternalContact(_configuration, _userId)
                {
                    UserId = _userId,
                    Id = GetContactId(addressBookEntry)
                };

                _logger.Debug("Contact ID is {ContactId}", contact.Id);
                
                if (!String.IsNullOrEmpty(addressBookEntry.EmailAddress))
                {
                    // Stored lowercased and trimmed so that GetGroupMemberContactId's email
                    // lookup, which uses the same form, can find this contact.
                    contact.EmailAddress = addressBookEntry.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim();
                }

                // Check if we can migrate frequent contacts. It's possible
                // that we have an address list that we need to exclude from
                // the migration. GMail automatically tries to add people that
                // are frequent contacts to your Google Contact list.
                if (!CanMigrateFrequentContact(contact.EmailAddress))
                {
                    // Removing the id means this contact counts as not exported in this run: group
                    // member lookup by id will not match it, and MarkSystemAddressBookOperations
                    // will not treat it as present.
                    _exportedContactIds.Remove(contact.Id);
                    return false;
                }

                contact.Type = (int)contactType;
                contact.AddressBook = _addressBookName;
                contact.DisplayName = addressBookEntry.DisplayName;

                // With no display name the email address is used instead, so a contact with only
                // an address still gets a name.
                if (String.IsNullOrEmpty(contact.DisplayName) && !String.IsNullOrEmpty(contact.EmailAddress))
                {
                    contact.DisplayName = contact.EmailAddress;
                }

                // Fills phone, name, organisation, address and comment fields before the email
                // addresses are added.
                AddUserFields(addressBookEntry, contact);
                // Personal books keep IM addresses and every valid email address on the entry; the
                // system book keeps one primary address, checked against addresses already used.
                if (!_isSystemAddressBook)
                {
                    AddIMAddresses(addressBookEntry, contact);
                    if (!AddEmailAddresses(addressBookEntry, contact))
                    {
                        _logger.Debug("Contact with email address already exists, skipping");
                        return false;

                    }
                }
                else
                {
                    if (!AddSingleAddress(addressBookEntry, contact))
                    {
                        _logger.Debug("Contact with email address already exists, skipping");
                        return false;
                    }
                }

                // The contact is saved before it is added to the book's group, so the membership
                // refers to a saved contact id.
                contact.Save();

                if (_configuration.CreateAddressBookGroups)
                {
                    AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, _addressBookGroup, contact.Id, _userId);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Retries stop once retryCount is above 4; the rethrown exception reaches the
                // catch in ProcessAddressBookEntry.
                if (retryCount > 4)
                {
                    throw;
                }
                _logger.Warn(ex, "Exception processing contact, will retry");
                return ProcessContact(addressBookEntry, contactType, statistics, retryCount + 1);
            }
        }

        /// <summary>
        /// Group member version of the contact export: it always uses the single-address path with
        /// its duplicate check, whatever the book type, and has no frequent-contact check and no IM
        /// addresses. It retries the same way, with at most six attempts before rethrowing.
        /// </summary>
        private bool ProcessContact(GroupMember groupMember, InternalContact.ContactType contactType, UserStatistics statistics, int retryCount)
        {
            try
            {
                _logger.Debug("Processing contact: {0}", groupMember.DisplayName == null ? "Unknown" : groupMember.DisplayName);

                var contact = new InternalContact(_configuration, _userId)
                {
                    UserId = _userId,
                    Id = GetContactId(groupMember)
                };

                _logger.Debug("GroupMember contact ID is {ContactId}", contact.Id);
                
                contact.Type = (int)contactType;
                if (!String.IsNullOrEmpty(groupMember.EmailAddress))
                {
                    contact.EmailAddress = groupMember.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim();
                }
                contact.DisplayName = groupMember.DisplayName;
                if (String.IsNullOrEmpty(contact.DisplayName) && !String.IsNullOrEmpty(contact.EmailAddress))
                {
                    contact.DisplayName = contact.EmailAddress;
                }
                contact.AddressBook = _addressBookName;
                
                AddUserFields(groupMember, contact);
                // Returns false when the address is invalid or, in the system book, already used;
                // nothing is saved then.
                if (!AddSingleAddress(groupMember, contact))
                {
                    _logger.Debug("Contact with email address already exists, skipping");
                    return false;
                }

                contact.Save();

                if (_configuration.CreateAddressBookGroups)
                {
                    AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, _addressBookGroup, contact.Id, _userId);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    throw;
                }
                _logger.Warn(ex, "Exception processing contact, will retry");
                return ProcessContact(groupMember, contactType, statistics, retryCount + 1);
            }
        }

        private bool ProcessContact(GroupMember groupMember, InternalContact.ContactType contactType, UserStatistics statistics)
        {
            // Starts the retry count at zero for the group member overload.
            return ProcessContact(groupMember, contactType, statistics, 0);
        }

        /// <summary>
        /// Adds each IM address as 'address:type', where type is the enum value's name with its
        /// first 16 characters removed; for example a 20-character name keeps its last 4. The
        /// collection and each item are released in finally blocks.
        /// </summary>
        private void AddIMAddresses(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding IM Addresses");

            IMAddresses imAddresses = null;
            try
            {
                imAddresses = addressBookEntry.IMAddresses;
                // The IM collection is indexed from 1, like the address book entries.
                for (int i = 1; i < imAddresses.Count + 1; i++)
                {
                    IMAddress imAddress = null;
                    try
                    {
                        imAddress = imAddresses.Item(i);
                        var imAddressType = imAddress.InstantMessagingAddress + ":" +
                                            imAddress.InstantMessagingAddressType.ToString().Substring(16);
                        contact.ImAddresses.Add(imAddressType);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref imAddress);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref imAddresses);
            }
        }

        /// <summary>
        /// A group member has only one email address, which goes through the same validation and
        /// duplicate rules as system book entries.
        /// </summary>
        private bool AddSingleAddress(GroupMember addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding Single Email Address (GroupMember)");
            return AddAddress(addressBookEntry.EmailAddress, contact);
        }
        
        /// <summary>
        /// Used for system book entries, so only the entry's main address is kept.
        /// </summary>
        private bool AddSingleAddress(AddressBookEntry4 addressBookEntry, InternalContact contact) 
        {            
            _logger.Debug("Adding Single Email Address (AddressBookEntry)");
            return AddAddress(addressBookEntry.EmailAddress, contact);
        }

        private bool AddAddress(string address, InternalContact contact)
        {
            if (StringUtil.IsValidEmail(address))
            {
                if (_isSystemAddressBook)
                {
                    // The duplicate check runs only after validation, so an invalid address does
                    // not reserve an entry in _emailAddresses.
                    if (!CheckContactAdded(address))
                    {
                        return false;
                    }
                }
                //The address is always the primary address as we only export one address per contact
                //for system address book entries.
                contact.AddEmailAddress(address.ToLower(CultureInfo.InvariantCulture) + ":True", true); // Set to primary email address
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds every valid address on a personal book entry as 'address:' plus that address's
        /// DefaultAddress value, which also sets the primary flag; invalid addresses are skipped
        /// one by one, and no duplicate check is made across contacts.
        /// </summary>
        private bool AddEmailAddresses(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding Email Addresses");
            bool processed = true;

            EMailAddresses emailAddresses = null;
            try
            {
                emailAddresses = addressBookEntry.EMailAddresses;
                // The address collection is indexed from 1; each item and the collection are
                // released in finally blocks.
                for (int i = 1; i < emailAddresses.Count + 1; i++)
                {
                    EmailAddress emailAddress = null;
                    try
                    {
                        emailAddress = emailAddresses.Item(i);
                        if (StringUtil.IsValidEmail(emailAddress.MailAddress))
                        {
                            contact.AddEmailAddress(
                                emailAddress.MailAddress.ToLower(CultureInfo.InvariantCulture) + ":" +
                                emailAddress.DefaultAddress, emailAddress.DefaultAddress);
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref emailAddress);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref emailAddresses);
            }

            return processed;
        }

        /// <summary>
        /// The first contact to use an address keeps it, and later contacts with the same trimmed,
        /// lowercased address are warned about and skipped. The list belongs to this exporter
        /// instance, so the check only covers contacts handled by the same instance.
        /// </summary>
        private bool CheckContactAdded(string address)
        {
            if (_emailAddresses.Contains(address.Trim().ToLower(CultureInfo.InvariantCulture)))
            {
                _logger.Warn("Another contact exists with the email address {Address}, contact will be skipped", address);
                return false;
            }

            _emailAddresses.Add(address.Trim().ToLower(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Only Finnish has its own home address field names; every other language uses the English
        /// names. The separate parts are stored on the contact and the returned text joins street,
        /// city, state, postcode and country in that order, so the postcode comes before the
        /// country even though it is assigned after it.
        /// </summary>
        private string GetHomeAddress(Fields fields, InternalContact contact)
        {
            _logger.Debug("Adding Home Address");

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
            {
                contact.HomeAddressStreet = GetFieldValue("Osoite (koti)", fields);
                contact.HomeAddressCity = GetFieldValue("Kaupunki (koti)", fields);
                contact.HomeAddressState = GetFieldValue("Osavaltio (koti)", fields);
                contact.HomeAddressCountry = GetFieldValue("Maa (koti)", fields);
                contact.HomeAddressPostCode = GetFieldValue("Postinumero (koti)", fields);

                return GetConcatenatedFieldValues(new[] { "Osoite (koti)", "Kaupunki (koti)", "Osavaltio (koti)", "Postinumero (koti)", "Maa (koti)" }, fields);
            }

            contact.HomeAddressStreet = GetFieldValue("Home Address", fields);
            contact.HomeAddressCity = GetFieldValue("Home City", fields);
            contact.HomeAddressState = GetFieldValue("Home State", fields);
            contact.HomeAddressCountry = GetFieldValue("Home Country", fields);
            contact.HomeAddressPostCode = GetFieldValue("Home ZIP", fields);

            return GetConcatenatedFieldValues(new[] { "Home Address", "Home City", "Home State", "Home ZIP", "Home Country" }, fields);
        }

        /// <summary>
        /// Chooses field names by language: English, German, Swedish and Finnish set the separate
        /// work address parts and return them joined in street, city, state, postcode, country
        /// order. The English_CaseSensitive preference only returns text joined from its own list
        /// of candidate names and sets no separate parts. Any other preference falls back to the
        /// English names.
        /// </summary>
        private string GetWorkAddress(Fields fields, InternalContact contact)
        {
            _logger.Debug("Adding Work Address");

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.English)
            {
                contact.WorkAddressStreet = GetFieldValue("Address", fields);
                contact.WorkAddressCity = GetFieldValue("City", fields);
                contact.WorkAddressState = GetFieldValue("State", fields);
                contact.WorkAddressCountry = GetFieldValue("Country", fields);
                contact.WorkAddressPostCode = GetFieldValue("ZIP Code", fields);

                return GetConcatenatedFieldValues(new[] { "Address", "City", "State", "ZIP Code", "Country" }, fields);
            }

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.German)
            {
                contact.WorkAddressStreet = GetFieldValue("Adresse", fields);
                contact.WorkAddressCity = GetFieldValue("Ort", fields);
                contact.WorkAddressState = GetFieldValue("Bundesland", fields);
                contact.WorkAddressCountry = GetFieldValue("Land", fields);
                contact.WorkAddressPostCode = GetFieldValue("Postleitzahl", fields);

                return GetConcatenatedFieldValues(new[] { "Adresse", "Ort", "Bundesland", "Postleitzahl", "Land" }, fields);
            }

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Swedish)
            {
                contact.WorkAddressStreet = GetFieldValue("Adress", fields);
                contact.WorkAddressCity = GetFieldValue("Stad", fields);
                contact.WorkAddressState = GetFieldValue("Poststopp", fields);
                contact.WorkAddressCountry = GetFieldValue("Land", fields);
                contact.WorkAddressPostCode = GetFieldValue("Postnummer", fields);

                return GetConcatenatedFieldValues(new[] { "Adress", "Stad", "Poststopp", "Postnummer", "Land" }, fields);
            }

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
            {
                contact.WorkAddressStreet = GetFieldValue("Osoite", fields);
                contact.WorkAddressCity = GetFieldValue("Postitoimipaikka", fields);
                contact.WorkAddressState = GetFieldValue("Osavaltio", fields);
                contact.WorkAddressCountry = GetFieldValue("Maa", fields);
                contact.WorkAddressPostCode = GetFieldValue("Postinumero", fields);

                return GetConcatenatedFieldValues(new[] { "Osoite", "Postitoimipaikka", "Osavaltio", "Postinumero", "Maa" }, fields);
            }

            // The preference is compared by the name of its enum value rather than by a typed
            // constant.
            if (_configuration.GroupWiseFieldsLanguagePreference.ToString() == "English_CaseSensitive")
            {
                return GetConcatenatedFieldValues(new[] { "siteLocation", "street", "Street", "city", "postalCode", "Postal (Zip) Code", "st", "State or Province", "co" }, fields);
            }

            contact.WorkAddressStreet = GetFieldValue("Address", fields);
            contact.WorkAddressCity = GetFieldValue("City", fields);
            contact.WorkAddressState = GetFieldValue("State", fields);
            contact.WorkAddressCountry = GetFieldValue("Country", fields);
            contact.WorkAddressPostCode = GetFieldValue("ZIP Code", fields);

            return GetConcatenatedFieldValues(new[] { "Address", "City", "State", "ZIP Code", "Country" }, fields);
        }

        private void AddUserFields(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            // Reads Fields again from the entry; AddFields releases the Fields object it is given.
            AddFields(contact, addressBookEntry.Fields);            
        }
        
        private void AddUserFields(GroupMember groupMember, InternalContact contact)
        {
            AddFields(contact, groupMember.Fields);
        }
        
        /// <summary>
        /// Copies per-language GroupWise fields into the contact. Several values fall back to a
        /// second field name when the first is empty, and the language branches fill different sets
        /// of properties, so for example only Finnish sets Anniversary and Assistant. A preference
        /// that matches no branch still gets addresses and the address book note; the Fields object
        /// is released in the finally block.
        /// </summary>
        private void AddFields(InternalContact contact, Fields fields)
        {
            _logger.Debug("Adding User Fields");

            try
            {
                if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.English)
                {
                    contact.OfficePhoneNumber = GetFieldValue("Office Phone Number", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GetFieldValue("Phone Number", fields);
                    }
                    contact.HomePhoneNumber = GetFieldValue("Home Phone Number", fields);
                    contact.Comments = GetFieldValue("Comments", fields);
                    contact.Organisation = GetFieldValue("Organization", fields);
                    contact.Title = GetFieldValue("Title", fields);
                    contact.Department = GetFieldValue("Department", fields);
                    contact.MobilePhoneNumber = GetFieldValue("Cellular Phone Number", fields);
                    if (String.IsNullOrEmpty(contact.MobilePhoneNumber))
                    {
                        contact.MobilePhoneNumber = GetFieldValue("Mobile Phone", fields);
                    }
                    contact.PagerNumber = GetFieldValue("Pager Number", fields);
                    contact.FaxNumber = GetFieldValue("Office Fax Number", fields);
                    if (String.IsNullOrEmpty(contact.FaxNumber))
                    {
                        contact.FaxNumber = GetFieldValue("Fax Number", fields);
                    }
                    contact.HomeFaxNumber = GetFieldValue("Home Fax Number", fields);
                    contact.OtherPhoneNumber = GetFieldValue("Other Phone Number", fields);
                    contact.PersonalWebSite = GetFieldValue("Personal Web Site", fields);
                    contact.WorkWebSite = GetFieldValue("Office Web Site", fields);
                    // The same Birthday text feeds both RawBirthday and TextBirthDay, parsed with
                    // the same culture.
                    contact.RawBirthday = GetRawBirthday(GetFieldValue("Birthday", fields), "en-US");
                    contact.Prefix = GetFieldValue("Prefix", fields);
                    contact.Postfix = GetFieldValue("Generation", fields);
                    contact.SurName = GetFieldValue("Last Name", fields);
                    contact.ForeName = GetFieldValue("First Name", fields);
                    contact.MiddleName = GetFieldValue("Middle Name", fields);
                    contact.Manager = GetFieldValue("Manager", fields);
                    contact.Location = GetFieldValue("Mailstop", fields);
                    contact.Profession = GetFieldValue("Profession", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GetFieldValue("Birthday", fields), "en-US");
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Swedish)
                {
                    contact.OfficePhoneNumber = GetFieldValue("Telefonnummer", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GetFieldValue("Telefonnummer till kontoret", fields);
                    }
                    contact.HomePhoneNumber = GetFieldValue("Telefonnummer hem", fields);
                    contact.Comments = GetFieldValue("Comments", fields);
                    contact.Organisation = GetFieldValue("Företag", fields);
                    contact.Title = GetFieldValue("Befattning", fields);
                    contact.Department = GetFieldValue("Avdelning", fields);
                    contact.MobilePhoneNumber = GetFieldValue("Mobiltelefon", fields);
                    contact.PagerNumber = GetFieldValue("Telefonnummer till sökare", fields);
                    contact.FaxNumber = GetFieldValue("Faxnummer", fields);
                    contact.PersonalWebSite = GetFieldValue("Webbplats", fields);
                    contact.WorkWebSite = GetFieldValue("Webbplats (kontor)", fields);
                    // The same birthday field is parsed twice with the Swedish culture, once for
                    // the text form and once for the raw date.
                    contact.TextBirthDay = GetGoogleBirthday(GetFieldValue("Födelsedag", fields), "sv-SE");
                    contact.RawBirthday = GetRawBirthday(GetFieldValue("Födelsedag", fields), "sv-SE");
                    contact.SurName = GetFieldValue("Efternamn", fields);
                    contact.ForeName = GetFieldValue("Förnamn", fields);
                    contact.MiddleName = GetFieldValue("Mellannamn", fields);
                    contact.Location = GetFieldValue("Poststopp", fields);
                    contact.Profession = GetFieldValue("Befattning", fields);
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.German)
                {
                    contact.OfficePhoneNumber = GetFieldValue("Telefonnummer", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GetFieldValue("Telefonnummer (Büro)", fields);
                    }
                    contact.HomePhoneNumber = GetFieldValue("Telefonnummer (Privat)", fields);
                    contact.Comments = GetFieldValue("Kommentar", fields);
                    contact.Organisation = GetFieldValue("Organisation", fields);
                    contact.Title = GetFieldValue("Titel", fields);
                    contact.MobilePhoneNumber = GetFieldValue("Mobiltelefonnummer", fields);
                    contact.FaxNumber = GetFieldValue("Faxnummer", fields);
                    contact.PersonalWebSite = GetFieldValue("Persönliche Website", fields);
                    contact.WorkWebSite = GetFieldValue("Geschäftliche Website", fields);
                    contact.RawBirthday = GetRawBirthday(GetFieldValue("Geburtstag", fields), "de-DE");
                    contact.Prefix = GetFieldValue("Präfix", fields);
                    contact.SurName = GetFieldValue("Nachname", fields);
                    contact.ForeName = GetFieldValue("Vorname", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GetFieldValue("Geburtstag", fields), "de-DE");
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
                {
                    contact.OfficePhoneNumber = GetFieldValue("Työpuhelin", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GetFieldValue("Puhelinnumero", fields);
                    }
                    contact.HomePhoneNumber = GetFieldValue("Kotipuhelinnumero", fields);
                    contact.Comments = GetFieldValue("Comments", fields);
                    contact.Organisation = GetFieldValue("Organisaatio", fields);
                    contact.Title = GetFieldValue("Nimike", fields);
                    contact.Department = GetFieldValue("Osasto", fields);
                    contact.MobilePhoneNumber = GetFieldValue("Matkapuhelin", fields);
                    if (String.IsNullOrEmpty(contact.MobilePhoneNumber))
                    {
                        contact.MobilePhoneNumber = GetFieldValue("Mobile Phone", fields);
                    }
                    contact.PagerNumber = GetFieldValue("Hakulaitteen numero", fields);
                    contact.FaxNumber = GetFieldValue("Toimiston faksinumero", fields);
                    contact.PersonalWebSite = GetFieldValue("Oma web-sivusto", fields);
                    contact.WorkWebSite = GetFieldValue("Työpaikan web-sivusto", fields);
                    contact.RawBirthday = GetRawBirthday(GetFieldValue("Syntymäpäivä", fields), "fi-FI");
                    // The anniversary is parsed by GetRawBirthday too, so an empty or unparseable
                    // value becomes the same epoch value as a missing birthday.
                    contact.Anniversary = GetRawBirthday(GetFieldValue("Hääpäivä", fields), "fi-FI");
                    contact.Assistant = GetFieldValue("Avustaja", fields);
                    contact.Prefix = GetFieldValue("Etuliite", fields);
                    contact.Postfix = GetFieldValue("Sukupolvi", fields);
                    contact.SurName = GetFieldValue("Sukunimi", fields);
                    contact.ForeName = GetFieldValue("Etunimi", fields);
                    contact.Manager = GetFieldValue("Hallintaohjelma", fields);
                    contact.Location = GetFieldValue("Sijainti", fields);
                    contact.Profession = GetFieldValue("Ammatti", fields);
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference.ToString() == "English_CaseSensitive")
                {
                    contact.OfficePhoneNumber = GetFieldValue("telephoneNumber", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GetFieldValue("Office Phone Number", fields);
                    }
                    contact.MobilePhoneNumber = GetFieldValue("mobile", fields);
                    if (String.IsNullOrEmpty(contact.MobilePhoneNumber))
                    {
                        contact.MobilePhoneNumber = GetFieldValue("Mobile Phone", fields);
                    }
                    contact.HomePhoneNumber = GetFieldValue("Home Phone Number", fields);
                    contact.Comments = GetFieldValue("Comments", fields);
                    // Both values are appended to Comments with labels, each after a line break
                    // when Comments already has text; a comment 'Note' with both values present
                    // ends up as three lines: the note, the name line and the code line.
                    var hotelName = GetFieldValue("costCenterDescription", fields);
                    if (!String.IsNullOrEmpty(hotelName))
                    {
                        if (!String.IsNullOrEmpty(contact.Comments))
                        {
                            contact.Comments += Environment.NewLine;
                        }
                        contact.Comments += "Hotel Name: " + hotelName;
                    }

                    var hotelCode = GetFieldValue("costCenter", fields);
                    if (!String.IsNullOrEmpty(hotelCode))
                    {
                        if (!String.IsNullOrEmpty(contact.Comments))
                        {
                            contact.Comments += Environment.NewLine;
                        }
                        contact.Comments += "Hotel Code: " + hotelCode;
                    }

                    contact.Organisation = GetFieldValue("company", fields);
                    if (String.IsNullOrEmpty(contact.Organisation))
                    {
                        contact.Organisation = GetFieldValue("Organization", fields);
                    }
                    contact.Title = GetFieldValue("title", fields);
                    if (String.IsNullOrEmpty(contact.Title))
                    {
                        contact.Title = GetFieldValue("Title", fields);
                    }
                    contact.Department = GetFieldValue("OU", fields);
                    if (String.IsNullOrEmpty(contact.Department))
                    {
                        contact.Department = GetFieldValue("Department", fields);
                    }
                    contact.PagerNumber = GetFieldValue("Pager Number", fields);
                    contact.FaxNumber = GetFieldValue("facsimileTelephoneNumber", fields);
                    if (String.IsNullOrEmpty(contact.FaxNumber))
                    {
                        contact.FaxNumber = GetFieldValue("Fax Number", fields);
                    }
                    contact.PersonalWebSite = GetFieldValue("Personal Web Site", fields);
                    contact.WorkWebSite = GetFieldValue("Office Web Site", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GetFieldValue("Birthday", fields), "en-US");
                    contact.VoipNumber = GetFieldValue("weltavikSkypeID", fields);
                    contact.RawBirthday = GetRawBirthday(GetFieldValue("Birthday", fields), "en-US");
                    contact.Prefix = GetFieldValue("Prefix", fields);
                    contact.Postfix = GetFieldValue("Generation", fields);
                    contact.SurName = GetFieldValue("Last Name", fields);
                    contact.ForeName = GetFieldValue("First Name", fields);
                    contact.MiddleName = GetFieldValue("Middle Name", fields);
                    contact.Manager = GetFieldValue("Manager", fields);
                    contact.Location = GetFieldValue("Mailstop", fields);
                    contact.Profession = GetFieldValue("Profession", fields);
                }

                // Runs after the language branch for every preference; except for
                // English_CaseSensitive work addresses, these calls also set the separate street,
                // city, state, country and postcode properties.
                contact.HomeAddress = GetHomeAddress(fields, contact);
                contact.WorkAddress = GetWorkAddress(fields, contact);

                // Every contact's comments end with the GroupWise book name, which is the raw Name
                // even for the main book, whose AddressBook value is the fixed main contacts name
                // instead.
                if (!String.IsNullOrEmpty(contact.Comments))
                {
                    contact.Comments += Environment.NewLine;
                }
                contact.Comments += "Address Book: " + _addressBook.Name;
                contact.AddressBook = _addressBookName;
            }
            finally
            {
                // Releases the Fields object passed in; callers hand over a freshly read Fields
                // and do not use it again.
                ComObjectReleaseUtil.Release(ref fields);
            }
        }

        /// <summary>
        /// Returns DateTimeUtility.EpochTime when the text is empty or cannot be parsed, so callers
        /// always get a DateTime. Parsing follows the given culture's date order, so the same text
        /// can give different dates under en-US and de-DE.
        /// </summary>
        private DateTime GetRawBirthday(string groupWiseBirthDay, string locale)
        {
            if (String.IsNullOrEmpty(groupWiseBirthDay))
            {
                return DateTimeUtility.EpochTime;
            }

            try
            {
                return DateTime.Parse(groupWiseBirthDay, new CultureInfo(locale));
            }
            catch (Exception)
            {
                return DateTimeUtility.EpochTime;
            }
        }

        /// <summary>
        /// Produces the birthday as yyyy-MM-dd text, formatted with en-US so the digits and
        /// separators do not depend on the machine's culture. Empty input, text that cannot be
        /// parsed, and a parse result of DateTime.MinValue all give an empty string.
        /// </summary>
        private string GetGoogleBirthday(string groupWiseBirthDay, string locale)
        {
            _logger.Debug("Adding Birthday");

            if (String.IsNullOrEmpty(groupWiseBirthDay))
            {
                return String.Empty;
            }

            try
            {
                var dateVal = DateTime.Parse(groupWiseBirthDay, new CultureInfo(locale));
                if (dateVal == DateTime.MinValue)
                {
                    return String.Empty;
                }
                return dateVal.ToString("yyyy-MM-dd", new CultureInfo("en-US"));
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Uses the same id rule as ProcessContactGroup, so an existing group is recognised before
        /// it would be saved again.
        /// </summary>
        private bool GroupExists(AddressBookEntry4 addressBookEntry)
        {
            var contact = new InternalGroup(_configuration, _userId)
            {
                Id = GetContactId(addressBookEntry)
            };

            return contact.Exists();
        }

        private bool ProcessContactGroup(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType,  UserStatistics statistics)
        {
            // Starts the retry count at zero.
            return ProcessContactGroup(addressBookEntry, contactType, statistics, 0);
        }

        /// <summary>
        /// Saves the group outside system processing, then handles each member, where contact
        /// members may trigger deep exports of their own, even in system processing. An exception
        /// from any member reruns the whole group from the start, saving the group again, with at
        /// most six attempts before the exception is rethrown to ProcessAddressBookEntry.
        /// </summary>
        private bool ProcessContactGroup(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, UserStatistics statistics, int retryCount)
        {
            GroupMembers groupMembers = null;
            try
            {
                var group = new InternalGroup(_configuration, _userId)
                {
                    UserId = _userId,
                    Id = GetContactId(addressBookEntry),
                    Name = addressBookEntry.DisplayName,
                    AddressBook = _addressBookName
                };

                // The group is saved before its members so that memberships refer to a stored
                // group; in system processing neither is saved.
                if (!_processSystemAddressBook)
                {
                    group.Save();
                }

                groupMembers = addressBookEntry.Members;
                // Members are indexed from 1, like the other GroupWise collections.
                for (int i = 1; i < groupMembers.Count + 1; i++)
                {
                    GroupMember member = groupMembers.Item(i);
                    try
                    {
                        ProcessGroupMember(statistics, group, member);
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref member);
                    }
                }

                // Reaching here means every member was handled without an exception, even if some
                // members could not be resolved to an id.
                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    throw;
                }
                _logger.Warn(ex, "Exception processing group, will retry");
                return ProcessContactGroup(addressBookEntry, contactType, statistics, retryCount + 1);
            }
            finally
            {
                // The retry call inside the catch runs before this finally, so each attempt's
                // Members collection is released as the calls unwind.
                ComObjectReleaseUtil.Release(ref groupMembers);
            }
        }

        /// <summary>
        /// Only internet address members and nested groups become memberships; no-send addresses
        /// and other member types are ignored. Contacts are resolved through
        /// GetGroupMemberContactId and nested groups by their own id. A membership is saved only
        /// outside system processing and only when an id was found.
        /// </summary>
        private void ProcessGroupMember(UserStatistics statistics, InternalGroup group, GroupMember member)
        {
            if (member.ObjType == AddressTypeConstants.AddressInternetAddress || member.ObjType == AddressTypeConstants.AddressGroup)
            {
                var groupMember = new InternalGroupMember(_configuration, _userId)
                {
                    UserId = _userId,
                    GroupId = group.Id,
                    GroupName = group.Name
                };

                if (member.ObjType == AddressTypeConstants.AddressInternetAddress)
                {
                    groupMember.IsGroup = false;
                    groupMember.MemberId = GetGroupMemberContactId(member, statistics);
                }
                else
                {
                    groupMember.IsGroup = true;
                    // A nested group's id comes from its own fields, without checking that the
                    // group has been exported.
                    groupMember.MemberId = GetGroupMemberGroupId(member);
                }

                if (!_processSystemAddressBook && groupMember.MemberId != null)
                {
                    groupMember.Save();
                }
            }
        }

        /// <summary>
        /// Turns a PABGuid value into an id: null gives '0'; otherwise the text's ASCII bytes are
        /// Base64 encoded, so 'ab' becomes 'YWI='. Encoding.ASCII turns characters outside ASCII
        /// into '?' before encoding.
        /// </summary>
        public string GetAddressBookEntryId(object fieldValue)
        {
            if (fieldValue == null)
            {
                return "0";
            }
            return Convert.ToBase64String((Encoding.ASCII).GetBytes(fieldValue.ToString()));
        }

        /// <summary>
        /// Reads the account's error property for failure reasons; any exception gives an empty
        /// string, so callers then append nothing.
        /// </summary>
        private string GetLastError()
        {
            try
            {
                return _account.AccountProperty[AccountPropertiesConstants.AcctPropError];
            }
            catch
            {
                return String.Empty;
            }
        }
    }
}
