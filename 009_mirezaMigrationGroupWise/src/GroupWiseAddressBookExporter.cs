/*
 * Exports one GroupWise address book for a migrating user into the migration database as contacts,
 * contact groups and group memberships, and records an item result and statistics for each entry.
 * ProcessAddressBook walks the COM entries in two passes: one for contacts and distribution lists,
 * one for contact lists. Each entry then goes through id derivation, exclusion and history checks,
 * and de-duplication against shared id sets. It is then saved by ProcessContact or
 * ProcessContactGroup, with retries. Group members are resolved to contact ids and are exported on
 * demand when configured. For a system address book, MarkSystemAddressBookOperations then compares
 * this run's ids with the previous run to mark new, updated and deleted contacts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using mireza.Common;
using mireza.Migration.Core;
using Interop.GroupwareTypeLibrary;
using NLog;
using DateTimeUtility = mireza.Common.DateTimeUtility;
using static mireza.Migration.Core.ItemResult;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// One instance serves one address book. The id sets come from the caller. _emailAddresses and
    /// _addressBookGroup belong to the instance, and _addressBookGroup is assigned only during the
    /// users pass of ProcessAddressBook on this same instance, so a groups pass run on a fresh
    /// instance sees it as null.
    /// </summary>
    internal class GroupWiseAddressBookExporter : ItemExporterBase
    {
        #region Fields
        /// <summary>
        /// A single static logger named after the class, shared by all instances.
        /// </summary>
        private static NLog.Logger _logger = LogManager.GetLogger("GroupWiseAddressBookExporter");

        /// <summary>
        /// Used in this class only to read the account's last-error text when an item fails.
        /// </summary>
        private Account8 _account;
        private AddressBook _addressBook;
        private UserConfiguration _user;
        /// <summary>
        /// Contact ids exported so far, held by reference from the caller so additions and removals
        /// made here are visible outside. Add returning false is the duplicate check that stops a
        /// contact being exported twice, and MarkSystemAddressBookOperations later reads the final
        /// set as this run's ids.
        /// </summary>
        private HybridSet<string> _exportedContactIds;
        /// <summary>
        /// Group ids exported so far, shared with the caller in the same way; Add returning false
        /// makes ProcessAddressBookEntry return before a second export of the same group.
        /// </summary>
        private HybridSet<string> _exportedGroupIds;

        /// <summary>
        /// Set from the book's own type in the constructor. When true, contacts get a single
        /// address with a cross-contact duplicate check instead of IM addresses and the full email
        /// list.
        /// </summary>
        private bool _isSystemAddressBook = false;
        /// <summary>
        /// Caller-chosen mode, separate from the book's type. When true, ids lose the user suffix,
        /// history checks on top-level entries are skipped, sync exclusions apply, and group and
        /// member records are not saved.
        /// </summary>
        private bool _processSystemAddressBook = false;
        /// <summary>
        /// Written onto every contact and group; the personal book gets a fixed token instead of
        /// its own name, set in the constructor.
        /// </summary>
        private string _addressBookName;
        /// <summary>
        /// Created per book only when CreateAddressBookGroups is on and the book is neither primary
        /// nor system; otherwise it stays null.
        /// </summary>
        private InternalGroup _addressBookGroup = null;
        private bool _isPrimaryAddressBook = false;

        /// <summary>
        /// Write-only switch. It must be set before ProcessAddressBook, because it changes the ids
        /// GetContactId produces, and those ids are stored in the shared sets.
        /// </summary>
        public bool ProcessSystemAddressBook
        {
            set { _processSystemAddressBook = value; }
        }

        /// <summary>
        /// Lowercased, trimmed addresses already taken by a contact from a system book during this
        /// instance's life. It is a list, so each check scans every earlier address.
        /// </summary>
        private List<string> _emailAddresses = new List<string>();

        #endregion


        #region Constructor

        /// <summary>
        /// Captures the book and the caller's shared id sets, and derives the name, primary flag
        /// and system flag from the book's subtype and type. No COM entries are read here.
        /// </summary>
        public GroupWiseAddressBookExporter(Configuration configuration, Account8 account, AddressBook addressBook, UserConfiguration user, HybridSet<string> exportedContactIds, HybridSet<string> exportedGroupIds)
            : base(configuration)
        {
            _account = account;
            _addressBook = addressBook;
            // The personal subtype is treated as the user's main contacts folder: it gets the
            // token name and is excluded from per-book contact groups.
            if (_addressBook.Subtype == AddressBookSubtypeConstants.AddressBookSubtypeConstantsPersonal)
            {
                _addressBookName = "%%MAIN_CONTACTS_FOLDER%%";
                _isPrimaryAddressBook = true;
            }
            else
            {
                _addressBookName = _addressBook.Name;
            }

            _user = user;
            // The user's import name becomes the owner of every record written here and, outside
            // system mode, the suffix on every contact and group id.
            _userId = _user.ImportName;
            _exportedContactIds = exportedContactIds;
            _exportedGroupIds = exportedGroupIds;

            // Check if system address book 
            if (_addressBook.ObjType == AddressBookTypeConstants.AddressBookTypeConstantsSystem)
            {
                _isSystemAddressBook = true;
            }
        }

        #endregion

        #region System Address Book Processing

        /// <summary>
        /// Reads the tracking table of system-book contact ids saved by the previous run. The table
        /// is keyed by the GroupWise account name, not by the migrating user. Any failure is logged
        /// and rethrown, so MarkSystemAddressBookOperations stops before it marks or clears
        /// anything.
        /// </summary>
        private List<string> GetLastRunProcessedIds()
        {
            var ids = new List<string>();
            try
            {
                var syncdb = DbAccessFactory.Create(_configuration, typeof(InternalSystemAddressBookContact),
                    _configuration.GroupwiseUserName, true, false);

                var entries = syncdb.GetAllEntries();
                foreach (var entry in entries)
                {
                    ids.Add(entry.Id);
                }
                return ids;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error getting last run of system address book ids. Message was: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Call after ProcessAddressBook, so that _exportedContactIds holds this run's ids.
        /// Example: last run {A,B}, this run {B,C}. A is marked Delete, B Update, and C New if it
        /// was saved in the contact cache. The tracking table is then rewritten to {B,C} for the
        /// next run.
        /// </summary>
        public void MarkSystemAddressBookOperations()
        {
            _logger.Debug("Marking system address book operations.");
            try
            {
                var lastRunIds = GetLastRunProcessedIds();
                _logger.Debug(
                    $"Got {lastRunIds.Count} Ids from last processed run. Checking for updates.");
                // First action things already in the list
                foreach (var id in lastRunIds)
                {
                    // A contact carrying only the id is enough to test whether the cache still
                    // holds a record for it.
                    var contact = new InternalContact(_configuration, _userId) {Id = id};

                    if (contact.Exists())
                    {
                        // If so, get it and mark for update
                        if (_exportedContactIds.Contains(id))
                        {
                            _logger.Debug("Last run contact " + id + " found in this run, marking for Update.");
                            // Loading first keeps the cached contact's data, and only the owner
                            // and operation are changed before saving.
                            contact.Load(id);
                            contact.UserId = _userId;
                            contact.Operation = (int) DatabaseOperation.Update;
                            contact.Save(true);
                        }
                        else
                        {
                            // The Delete record is saved without Load, so only Id, UserId and
                            // Operation are set on it.
                            _logger.Debug("Last run contact " + id + " not found in this run, marking for Delete.");
                            contact.UserId = _userId;
                            contact.Operation = (int) DatabaseOperation.Delete;
                            contact.Save(true);
                        }
                    }
                    else
                    {
                        // An id in the tracking table with no cached contact is left as it is; it
                        // is not carried forward unless this run exported it again.
                        _logger.Debug("Last run contact " + id + " does not exist.");
                    }
                }

                _logger.Debug(
                    $"Processing this run for {_exportedContactIds.Keys.Count} 'New' sync items.");
                // Now process new ids
                foreach (var id in _exportedContactIds.Keys)
                {
                    var contact = new InternalContact(_configuration, _userId) {Id = id};
                    // Ids present in both runs were already marked Update by the first loop and
                    // are skipped here, so each id is marked once.
                    if (!lastRunIds.Contains(id))
                    {
                        _logger.Debug("Contact " + id + " not found in last run, creating 'New' entry.");
                        if (contact.Exists())
                        {
                            _logger.Debug("Contact " + id + " found in database cache, marking for 'New' entry.");

                            // if so, get it and mark for new update
                            contact.Load(id);
                            contact.UserId = _userId;
                            contact.Operation = (int) DatabaseOperation.New;
                            contact.Save(true);
                        }
                        else
                        {
                            // No cached record means ProcessContact saved nothing for this id, for
                            // example after a duplicate or invalid address.
                            _logger.Debug("Contact " + id + " not found in database cache, likely skipped");
                        }
                    }
                }

                // Clear must come before write so the table ends up holding exactly this run's
                // ids. The previous list was already read into lastRunIds, so clearing loses
                // nothing the loops still need.
                ClearAddressBookSyncIds();
                WriteAddressBookSyncIds();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error processing system address book update type. Message was: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Stores one tracking row per id in this run's exported set, under the GroupWise account
        /// name, for GetLastRunProcessedIds on the next run.
        /// </summary>
        private void WriteAddressBookSyncIds()
        {
            foreach (var id in _exportedContactIds.Keys)
            {
                var contact = new InternalSystemAddressBookContact(_configuration, _configuration.GroupwiseUserName) {Id = id};
                contact.Save(false);
            }
        }

        /// <summary>
        /// Empties the tracking table that GetLastRunProcessedIds reads, using the same account
        /// name and factory arguments.
        /// </summary>
        private void ClearAddressBookSyncIds()
        {
            var eventdb = DbAccessFactory.Create(_configuration, typeof(InternalSystemAddressBookContact),
                _configuration.GroupwiseUserName, true, false);

            eventdb.Clear();
        }

        #endregion

        #region Export Methods

        /// <summary>
        /// Two passes over the same book. users=true exports contacts and distribution lists;
        /// users=false exports contact lists as groups. Member lookup first checks
        /// _exportedContactIds, so running the users pass first lets members resolve to contacts
        /// exported from this book.
        /// </summary>
        public void ProcessAddressBook(UserStatistics statistics, bool users)
        {
            _logger.Debug("Processing address book {0}, {1}", _addressBook.Name, (users ? "for users" : "for groups"));

            AddressBookEntries addressBookEntries = null;
            try
            {
                // The entry collection is a COM object; the outer finally releases it even when a
                // stop request throws out of the loop.
                addressBookEntries = _addressBook.AddressBookEntries;

                if (users)
                {
                    // The users pass records the address book itself and, when enabled, its
                    // contact group; the groups pass writes neither.
                    SaveAddressBook(_configuration, _userId, _addressBookName);
                    if (_configuration.CreateAddressBookGroups && !_isPrimaryAddressBook && !_isSystemAddressBook)
                    {
                        _addressBookGroup = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration,
                            statistics, _addressBookName, _userId);
                    }

                    // GroupWise collections are 1-based, so for Count 3 this visits indexes 1, 2
                    // and 3.
                    for (int i = 1; i < addressBookEntries.Count + 1; i++)
                    {
                        // Checked before each entry; the exception ends the whole book, and both
                        // finally blocks still release their COM objects.
                        if (Controller.Stop)
                            throw new GroupWiseExporterException("Export stopped");
                        AddressBookEntry4 addressBookEntry = null;
                        try
                        {
                            try
                            {
                                addressBookEntry = (AddressBookEntry4) addressBookEntries.Item(i);
                            }
                            catch (Exception ex)
                            {
                                // A failed fetch is recorded with no id, since none could be read.
                                // The continue still runs the inner finally, which releases the
                                // null entry.
                                ItemResult.RecordItemExportFailure(_configuration, null, _userId, MessageType.Contact,
                                    ex.Message, statistics);
                                continue;
                            }

                            // Other entry types, such as contact lists, are released and ignored
                            // in this pass and handled by the groups pass.
                            if ((addressBookEntry.ObjType == AddressTypeConstants.AddressTypeContact) ||
                                (addressBookEntry.ObjType == AddressTypeConstants.AddressTypeDistributionList))
                                ProcessAddressBookEntry(addressBookEntry, statistics);
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref addressBookEntry);
                        }
                    }
                }
                else
                {
                    // The groups pass has the same loop shape, but failures are recorded as
                    // contact-group results.
                    for (int i = 1; i < addressBookEntries.Count + 1; i++)
                    {
                        if (Controller.Stop)
                            throw new GroupWiseExporterException("Export stopped");
                        AddressBookEntry4 addressBookEntry = null;
                        try
                        {
                            try
                            {
                                addressBookEntry = (AddressBookEntry4) addressBookEntries.Item(i);
                            }
                            catch (Exception ex)
                            {
                                ItemResult.RecordItemExportFailure(_configuration, null, _userId,
                                    MessageType.ContactGroup, ex.Message, statistics);
                                continue;
                            }

                            // Only contact lists become groups; contacts reached through them are
                            // handled as members inside ProcessContactGroup.
                            if (addressBookEntry.ObjType == AddressTypeConstants.AddressTypeContactList)
                                ProcessAddressBookEntry(addressBookEntry, statistics);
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
                ComObjectReleaseUtil.Release(ref addressBookEntries);
            }
        }

        /// <summary>
        /// Handles one top-level entry, either a contact or distribution list, or a contact list.
        /// It derives the id, applies exclusion, history and duplicate checks, exports the entry,
        /// and saves an item result and statistics. The 201 and 500 codes distinguish "already in
        /// the cache" from "failed" in the saved result.
        /// </summary>
        private void ProcessAddressBookEntry(AddressBookEntry4 addressBookEntry, UserStatistics statistics)
        {
            _logger.Debug("Processing Address Book Entry: {0}",
                addressBookEntry.DisplayName == null ? "Unknown" : addressBookEntry.DisplayName);

            // Sync exclusions apply only in system mode, and only to contact entries with an email
            // address.
            if (_processSystemAddressBook && GetExcludeFromSync(addressBookEntry))
            {
                _logger.Debug("Excluding address book entry as address has been specified in excluded addresses");
                return;
            }

            var contactId = GetContactId(addressBookEntry);
            _logger.Info("Got contact ID of " + contactId);
            // Without an id nothing can be de-duplicated or saved. The fields are dumped to the
            // log, and no result or statistic is recorded.
            if (contactId == null)
            {
                GroupWiseItemExporter.PrintFields(addressBookEntry.Fields);
                _logger.Warn("Unable to obtain unique ID, cannot process entry");
            }

            else
            {
                var itemResult = new ItemResultExport(_configuration, _userId);
                itemResult.Id = contactId;
                itemResult.Details = string.Format("Title: {0}", addressBookEntry.DisplayName);
                itemResult.UserId = _userId;

                if ((addressBookEntry.ObjType == AddressTypeConstants.AddressTypeContact) ||
                    (addressBookEntry.ObjType == AddressTypeConstants.AddressTypeDistributionList))
                {
                    // In system mode the history check is skipped, so previously migrated entries
                    // are exported again and their ids reach MarkSystemAddressBookOperations for
                    // Update marking.
                    if (!_processSystemAddressBook && MigrationHistoryManager.HadHistoryResult(_configuration, _userId, contactId))
                    {
                        _logger.Debug("Item with id '" + contactId + "' has already been migrated, skipping");

                        SaveAlreadyMigratedResult(_configuration, statistics, contactId, _userId, MessageType.Contact, true, true, "Already Migrated");

                        return;
                    }

                    // Add fails when this id was already exported in this run, for example from
                    // another book or as a group member. The entry is then dropped with no result.
                    if (!_exportedContactIds.Add(contactId))
                        return;
                    itemResult.DetailedType = MessageType.Contact.ToString();
                }
                else if (addressBookEntry.ObjType == AddressTypeConstants.AddressTypeContactList)
                {
                    if (!_processSystemAddressBook && MigrationHistoryManager.HadHistoryResult(_configuration, _userId, contactId))
                    {
                        _logger.Debug("Item with id '" + contactId + "' has already been migrated, skipping");

                        SaveAlreadyMigratedResult(_configuration, statistics, contactId, _userId, MessageType.ContactGroup, true, true, "Already Migrated");

                        return;
                    }

                    if (!_exportedGroupIds.Add(contactId))
                        return;
                    itemResult.DetailedType = MessageType.ContactGroup.ToString();
                }

                try
                {
                    if ((addressBookEntry.ObjType == AddressTypeConstants.AddressTypeContact) ||
                        (addressBookEntry.ObjType == AddressTypeConstants.AddressTypeDistributionList))
                    {
                        var saveResult = true;
                        // A contact already in the cache is counted as a success with code 201
                        // rather than being rewritten.
                        if (!ContactExists(addressBookEntry))
                        {
                            if (!ProcessContact(addressBookEntry, InternalContact.ContactType.Contact, statistics))
                                saveResult = false;
                        }
                        else
                        {
                            itemResult.Code = 201;
                            itemResult.Reason = "Contact already exists";
                        }

                        // ProcessContact returns false when the contact was not saved, for example
                        // after a frequent-contact exclusion or an invalid or duplicate address.
                        // No result is written and nothing is counted.
                        if (saveResult)
                        {
                            itemResult.Save(true);
                            statistics.ContactExportSuccess++;
                        }
                    }
                    else if (addressBookEntry.ObjType == AddressTypeConstants.AddressTypeContactList)
                    {
                        var saveResult = true;
                        if (!GroupExists(addressBookEntry))
                        {
                            if (!ProcessContactGroup(addressBookEntry, InternalContact.ContactType.Contact, statistics))
                                saveResult = false;
                        }
                        else
                        {
                            itemResult.Code = 201;
                            itemResult.Reason = "Group already exists";
                        }

                        // Group results and success counts are written only outside system mode,
                        // matching ProcessContactGroup, which saves no group in that mode.
                        if (!_processSystemAddressBook & saveResult)
                        {
                            itemResult.Save(true);
                            statistics.GroupExportSuccess++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only log real (contact and group) address book entry's failures, not group members
                    if ((addressBookEntry.ObjType == AddressTypeConstants.AddressTypeContact) ||
                        (addressBookEntry.ObjType == AddressTypeConstants.AddressTypeDistributionList))
                        statistics.ContactExportFailure++;
                    else if (!_processSystemAddressBook && addressBookEntry.ObjType == AddressTypeConstants.AddressTypeContactList)
                        statistics.GroupExportFailure++;

                    // Any exception left after the retries inside ProcessContact or
                    // ProcessContactGroup is recorded as a code 500 result.
                    itemResult.Code = 500;
                    itemResult.Reason = ex.Message;

                    // For any exception other than NullReferenceException, the account's
                    // last-error text is appended. Example: reason "X" with last error "Y" becomes
                    // "X Code: Y". An empty last error leaves the reason unchanged.
                    if (!(ex is NullReferenceException))
                    {
                        var lastError = GetLastError();

                        if (!string.IsNullOrEmpty(lastError))
                            itemResult.Reason = itemResult.Reason + " Code: " + lastError;
                    }

                    // The failure result is saved in every mode, including system mode for groups,
                    // where success results are not saved.
                    itemResult.Save(true);

                    _logger.Warn(ex, "Message ID: " + contactId +
                        ". Exception processing contact or group, will be skipped");
                }
            }
        }

        /// <summary>
        /// Exports a group member as a contact. It is reached from GetGroupMemberContactId when
        /// ExportAllGroupMembers is on. Unlike the top-level overload, it checks history even in
        /// system mode, and it processes only contact-type members.
        /// </summary>
        private void ProcessAddressBookEntry(GroupMember groupMember, UserStatistics statistics)
        {
            _logger.Debug("Processing GroupMember Entry: {0}",
                groupMember.DisplayName == null ? "Unknown" : groupMember.DisplayName);

            if (_processSystemAddressBook && GetExcludeFromSync(groupMember))
            {
                _logger.Debug("Excluding address book entry as address has been specified in excluded addresses");
                return;
            }

            var contactId = GetContactId(groupMember);
            if (contactId == null)
            {
                GroupWiseItemExporter.PrintFields(groupMember.Fields);
                _logger.Warn("Unable to obtain unique ID, cannot process entry");
            }
            else
            {

                // This check runs before the result object is built, so a previously migrated
                // member produces only the "Already Migrated" record.
                if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, contactId))
                {
                    _logger.Debug("Item with id '" + contactId + "' has already been migrated, skipping");

                    SaveAlreadyMigratedResult(_configuration, statistics, contactId, _userId, MessageType.Contact, true, true, "Already Migrated");

                    return;
                }

                var itemResult = new ItemResultExport(_configuration, _userId);
                itemResult.Id = contactId;
                itemResult.UserId = _userId;
                itemResult.Details = string.Format("Title: {0}", groupMember.DisplayName);

                // Non-contact members are neither added to the id set nor exported, and the try
                // block below does nothing for them.
                if (groupMember.ObjType == AddressTypeConstants.AddressTypeContact)
                {
                    if (!_exportedContactIds.Add(contactId))
                        return;

                    itemResult.DetailedType = MessageType.Contact.ToString();

                }

                try
                {
                    if (groupMember.ObjType == AddressTypeConstants.AddressTypeContact)
                    {
                        var saveResult = true;
                        if (!ContactExists(groupMember))
                        {
                            if (!ProcessContact(groupMember, InternalContact.ContactType.Contact, statistics))
                                saveResult = false;
                        }
                        else
                        {
                            itemResult.Code = 201;
                            itemResult.Reason = "Contact already exists";
                        }

                        if (saveResult)
                        {
                            itemResult.Save(true);
                            statistics.ContactExportSuccess++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only log real contact's failures, not group members
                    if (groupMember.ObjType == AddressTypeConstants.AddressTypeContact)
                        statistics.ContactExportFailure++;

                    itemResult.Code = 500;
                    itemResult.Reason = ex.Message;

                    if (!(ex is NullReferenceException))
                    {
                        var lastError = GetLastError();

                        if (!string.IsNullOrEmpty(lastError))
                            itemResult.Reason = itemResult.Reason + " Code: " + lastError;
                    }

                    itemResult.Save(true);

                    _logger.Warn(ex, "Message ID: " + contactId +
                        ". Exception processing GroupMember, will be skipped");
                }
            }
        }


        private bool CanMigrateFrequentContact(string address)
        {
            // Check against excluded addresses
            if (string.IsNullOrEmpty(address))
                return true;

            if (_addressBook.Subtype == AddressBookSubtypeConstants.AddressBookSubtypeConstantsPersonal)
            {
                foreach (var excludedAddress in _configuration.ExcludedFrequentContactAddresses)
                {
                    if (excludedAddress.StartsWith("*"))
                    {
                        if (address.EndsWith(excludedAddress.Substring(1), StringComparison.InvariantCultureIgnoreCase))
                        {
                            _logger.Debug("Frequent contact '" + address + "' matches wildcard exclusion of '" +
                                          excludedAddress + "', skipping");
                            return false;
                        }
                    }
                    else if (excludedAddress.Equals(address, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _logger.Debug("Frequent contact '" + address + "' matches excluded address, skipping");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only contact entries with an email address can be excluded. The address is lowercased
        /// before the lookup, so it matches configured entries written in lowercase.
        /// </summary>
        private bool GetExcludeFromSync(AddressBookEntry4 addressBookEntry)
        {
            if (addressBookEntry.ObjType != AddressTypeConstants.AddressTypeContact)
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
        /// The same rule as the entry overload, for group members, so a member excluded here is not
        /// exported on demand.
        /// </summary>
        private bool GetExcludeFromSync(GroupMember addressBookEntry)
        {
            if (addressBookEntry.ObjType != AddressTypeConstants.AddressTypeContact)
            {
                return false;
            }

            string email = addressBookEntry.EmailAddress;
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
        /// Tries three fields in order: PABGuid, then GUID, then External GUID. A missing field, or
        /// a null value on the last two, throws; the exception is caught and the next field is
        /// tried. Null is returned only when all three fail.
        /// </summary>
        private string GetContactId(AddressBookEntry4 addressBookEntry)
        {
            {
                Field field = null;
                try
                {
                    // The PABGuid value is Base64-encoded by GetAddressBookEntryId; a null value
                    // gives "0", so the id becomes "0" plus the suffix.
                    field = addressBookEntry.Fields.Item("PABGuid", FieldTypeConstants.FieldTypeString);
                    var id = GetAddressBookEntryId(field.Value);
                    // Outside system mode the user id is appended, so the same GroupWise entry
                    // gets a separate record per user; in system mode the id is shared across
                    // users.
                    return id + (!_processSystemAddressBook ? _userId : string.Empty);
                }
                catch (Exception ex)
                {
                    _logger.Debug("Unable to get PABGuid (string) for contact. " + ex.Message);
                }
                finally
                {
                    // The finally runs after the return value is computed, so the field is
                    // released on success too.
                    ComObjectReleaseUtil.Release(ref field);
                }

            }

            {
                Field field = null;
                try
                {
                    // GUID and External GUID are used as plain text, not encoded, so their ids
                    // take a different form from PABGuid ids.
                    field = addressBookEntry.Fields.Item("GUID", FieldTypeConstants.FieldTypeString);
                    var id = field.Value.ToString();
                    return id + (!_processSystemAddressBook ? _userId : string.Empty);
                }
                catch (Exception ex)
                {
                    _logger.Debug("Unable to get GUID (string) for contact. " + ex.Message);
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref field);
                }
            }

            {
                Field field = null;
                try
                {
                    field = addressBookEntry.Fields.Item("External GUID", FieldTypeConstants.FieldTypeString);
                    var id = field.Value.ToString();
                    return id + (!_processSystemAddressBook ? _userId : string.Empty);
                }
                catch (Exception ex)
                {
                    _logger.Debug("Unable to get External GUID (string) for contact. " + ex.Message);
                    _logger.Debug("Unable to get ID for contact, PABGuid, GUID or External GUID fields do not exist");
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref field);
                }
            }

            return null;
        }

        /// <summary>
        /// The same fallback chain and suffix rule as the entry overload. The first two failures
        /// are swallowed silently, and only the final one is logged.
        /// </summary>
        private string GetContactId(GroupMember groupMember)
        {
            {
                Field field = null;
                try
                {
                    field = groupMember.Fields.Item("PABGuid", FieldTypeConstants.FieldTypeString);
                    var id = GetAddressBookEntryId(field.Value);
                    return id + (!_processSystemAddressBook ? _userId : string.Empty);
                }
                catch (Exception)
                {
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref field);
                }
            }

            {
                Field field = null;
                try
                {
                    field = groupMember.Fields.Item("GUID", FieldTypeConstants.FieldTypeString);
                    var id = field.Value.ToString();
                    return id + (!_processSystemAddressBook ? _userId : string.Empty);
                }
                catch (Exception)
                {
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref field);
                }
            }

            {
                Field field = null;
                try
                {
                    field = groupMember.Fields.Item("External GUID", FieldTypeConstants.FieldTypeString);
                    var id = field.Value.ToString();
                    return id + (!_processSystemAddressBook ? _userId : string.Empty);
                }
                catch (Exception)
                {
                    _logger.Debug("Unable to get ID for contact, PABGuid, GUID or External GUID fields do not exist");
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref field);
                }
            } 
            return null;
        }

        /// <summary>
        /// A nested contact list's member id is derived the same way as the group's own id in
        /// ProcessContactGroup, so it points at that group's record.
        /// </summary>
        private string GetGroupMemberGroupId(GroupMember groupMember)
        {
            return GetContactId(groupMember);
        }

        private string GetGroupMemberContactId(GroupMember groupMember, UserStatistics statistics)
        {
            return GetGroupMemberContactId(groupMember, statistics, false);
        }

        /// <summary>
        /// Resolves a contact member in stages. First it takes the derived id if that id was
        /// exported and is cached. Next it looks up a cached contact by the member's normalized
        /// email. Last, when ExportAllGroupMembers is on, it exports the member once and retries.
        /// Null means the member link is not saved.
        /// </summary>
        private string GetGroupMemberContactId(GroupMember groupMember, UserStatistics statistics, bool extraExportMade)
        {
            if (extraExportMade)
            {
                _logger.Debug("Calling LocateFromEmailAddress following explicit GroupMember export");
            }
            else
            {
                _logger.Debug("Calling LocateFromEmailAddress");
            }

            var id = GetContactId(groupMember);
            if (id != null)
            {
                _logger.Debug("GroupMember contact ID is " + GetContactId(groupMember));

                // Both tests are needed: an id can be in the set while the cache lacks it, and
                // ProcessContact removes excluded ids from the set.
                if (_exportedContactIds.Contains(id) && ContactExists(groupMember))
                {
                    _logger.Debug("Found GroupMember from exported contacts, with ID: " + id);
                    return id;
                }
            }

            if (groupMember.EmailAddress != null)
            {
                _logger.Debug("GroupMember not found from ID, try email address");
                // The address is lowercased and trimmed the same way ProcessContact stores it, so
                // the lookup can match contacts found under another id.
                var contactIdFromEmailAddresss = new InternalContact(_configuration, _userId).LocateFromEmailAddress(_userId, groupMember.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim());
                if (contactIdFromEmailAddresss != null)
                {
                    _logger.Debug("GroupMember found by email address: " + groupMember.EmailAddress);
                    return contactIdFromEmailAddresss;
                }
            }

            // The recursive call passes true, so at most one explicit export and one extra lookup
            // happen before giving up.
            if (_configuration.ExportAllGroupMembers && id != null && !extraExportMade)
            {
                _logger.Debug("GroupMember not found from currently exported users, explicitly export this member");
                ProcessAddressBookEntry(groupMember, statistics);
                return GetGroupMemberContactId(groupMember, statistics, true); ;
            }

            _logger.Debug("GroupMember cannot be found by any means");
            return null;
        }

        /// <summary>
        /// Tests whether the cache already holds a contact under the id GetContactId derives for
        /// this entry, including the user suffix.
        /// </summary>
        private bool ContactExists(AddressBookEntry4 addressBookEntry)
        {
            var contact = new InternalContact(_configuration, _userId) {
                Id = GetContactId(addressBookEntry)
            };

            return contact.Exists();
        }

        private bool ContactExists(GroupMember addressBookEntry)
        {
            var contact = new InternalContact(_configuration, _userId) {
                Id = GetContactId(addressBookEntry)
            };

            return contact.Exists();
        }

        /// <summary>
        /// Starts the retry chain at zero.
        /// </summary>
        private bool ProcessContact(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType,
                                     UserStatistics statistics)
        {
            return ProcessContact(addressBookEntry, contactType, statistics, 0);
        }

        /// <summary>
        /// Builds and saves one contact from a top-level entry. It returns false when the contact
        /// is deliberately not saved, and true after a save. Any exception is retried by calling
        /// itself with a higher count.
        /// </summary>
        private bool ProcessContact(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, UserStatistics statistics, int retryCount)
        {

            try
            {
                _logger.Debug("Processing contact: {0}",
                    addressBookEntry.DisplayName == null ? "Unknown" : addressBookEntry.DisplayName);

                var contact = new InternalContact(_configuration, _userId) {UserId = _userId};

                contact.Id = GetContactId(addressBookEntry);
                _logger.Debug("Contact ID is " + contact.Id);

                // The address is stored lowercased and trimmed, so later email lookups and the
                // frequent-contact check compare normalized text.
                if (!string.IsNullOrEmpty(addressBookEntry.EmailAddress))
                {
                    contact.EmailAddress = addressBookEntry.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim();
                }

                // Removing the id undoes the Add made in ProcessAddressBookEntry, so
                // MarkSystemAddressBookOperations and member lookup do not treat the excluded
                // contact as exported.
                if (!CanMigrateFrequentContact(contact.EmailAddress))
                {
                    _exportedContactIds.Remove(contact.Id);
                    return false;
                }

                contact.Type = (int) contactType;
                contact.AddressBook = _addressBookName;
                contact.DisplayName = addressBookEntry.DisplayName;

                // Contacts with no display name fall back to their email address so they still
                // have a visible name.
                if (string.IsNullOrEmpty(contact.DisplayName) && !string.IsNullOrEmpty(contact.EmailAddress))
                {
                    contact.DisplayName = contact.EmailAddress;
                }

                AddUserFields(addressBookEntry, contact);
                // An entry from a system book gets only its primary address, checked for
                // duplicates across contacts. Other books get IM addresses and every valid email
                // address.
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

                contact.Save();

                // Membership is added only after a successful save, so the group never lists a
                // contact that was skipped.
                if (_configuration.CreateAddressBookGroups)
                {
                    AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, _addressBookGroup,
                        contact.Id, _userId);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Counts run 0 to 5, so there are six attempts in all; the failure at count 5 is
                // rethrown to ProcessAddressBookEntry. Each attempt rebuilds the contact from
                // scratch.
                if (retryCount > 4)
                {
                    throw;
                }

                _logger.Warn(ex, "Exception processing contact, will retry");
                return ProcessContact(addressBookEntry, contactType, statistics, retryCount + 1);
            }
        }

        /// <summary>
        /// The group-member counterpart. It has no frequent-contact check and no IM addresses, and
        /// it always uses the single-address path. The cross-contact duplicate check applies only
        /// when the book itself is a system book.
        /// </summary>
        private bool ProcessContact(GroupMember groupMember, InternalContact.ContactType contactType, UserStatistics statistics, int retryCount) {

            try
            {
                _logger.Debug("Processing contact: {0}",
                    groupMember.DisplayName == null ? "Unknown" : groupMember.DisplayName);

                var contact = new InternalContact(_configuration, _userId) {UserId = _userId};

                contact.Id = GetContactId(groupMember);
                _logger.Debug("GroupMember contact ID is " + contact.Id);

                contact.Type = (int) contactType;
                if (!string.IsNullOrEmpty(groupMember.EmailAddress))
                {
                    contact.EmailAddress = groupMember.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim();
                }

                contact.DisplayName = groupMember.DisplayName;

                if (string.IsNullOrEmpty(contact.DisplayName) && !string.IsNullOrEmpty(contact.EmailAddress))
                {
                    contact.DisplayName = contact.EmailAddress;
                }

                contact.AddressBook = _addressBookName;
                AddUserFields(groupMember, contact);

                // A false return here also covers a member with no valid email address, so such
                // members are never saved.
                if (!AddSingleAddress(groupMember, contact))
                {
                    _logger.Debug("Contact with email address already exists, skipping");
                    return false;
                }

                contact.Save();

				if (_configuration.CreateAddressBookGroups)
                {
					AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, this._addressBookGroup,
                        contact.Id, _userId);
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
            return ProcessContact(groupMember, contactType, statistics, 0);
        }

        /// <summary>
        /// Adds one entry per IM address, joining the address and a trailing part of its type's
        /// enum name with a colon. Each item and the collection are released in finally blocks.
        /// </summary>
        private void AddIMAddresses(AddressBookEntry4 addressBookEntry, InternalContact contact) {
            _logger.Debug("Adding IM Addresses");
            IMAddresses addresses = null;
            try
            {
                addresses = addressBookEntry.IMAddresses;

                for (var i = 1; i < addresses.Count + 1; i++)
                {
                    IMAddress address = null;
                    try
                    {
                        address = addresses.Item(i);
                        var entry = address.InstantMessagingAddress + ":" +
                                    address.InstantMessagingAddressType.ToString().Substring(16);
                        contact.ImAddresses.Add(entry);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref address);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref addresses);
            }
        }

        /// <summary>
        /// Passes the member's primary email to AddAddress; the result decides whether
        /// ProcessContact saves.
        /// </summary>
        private bool AddSingleAddress(GroupMember addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding Single Email Address (GroupMember)");

            return AddAddress(addressBookEntry.EmailAddress, contact);
        }

        /// <summary>
        /// Used for system-book entries; the result decides whether ProcessContact saves.
        /// </summary>
        private bool AddSingleAddress(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding Single Email Address (AddressBookEntry)");

            return AddAddress(addressBookEntry.EmailAddress, contact);
        }

        /// <summary>
        /// Returns false for an address that fails validation and, in a system book, for one
        /// already used by an earlier contact. Either way the caller skips the save.
        /// </summary>
        private bool AddAddress(string address, InternalContact contact)
        {
            if (StringUtil.IsValidEmail(address))
            {
                if (_isSystemAddressBook && !CheckContactAdded(address))
                {
                    return false;
                }

                // The ":True" suffix marks this single address as the default, in the same
                // "address:flag" form AddEmailAddresses uses.
                contact.AddEmailAddress(
                    address.ToLower(CultureInfo.InvariantCulture) + ":True", true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds every valid address on the entry in "address:IsDefault" form, passing the default
        /// flag as well. Invalid addresses are skipped without logging.
        /// </summary>
        private bool AddEmailAddresses(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding Email Addresses");

            var returnResult = true;

            EMailAddresses addresses = null;
            try
            {
                addresses = addressBookEntry.EMailAddresses;
                for (var i = 1; i < addresses.Count + 1; i++)
                {
                    EmailAddress address = null;
                    try
                    {
                        address = addresses.Item(i);

                        if (StringUtil.IsValidEmail(address.MailAddress))
                        {
                            contact.AddEmailAddress(
                                address.MailAddress.ToLower(CultureInfo.InvariantCulture) + ":" + address.DefaultAddress,
                                address.DefaultAddress);
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref address);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref addresses);
            }

            return returnResult;
        }

        private bool CheckContactAdded(string address)
        {
            if (_emailAddresses.Contains(address.Trim().ToLower(CultureInfo.InvariantCulture)))
            {
                _logger.Warn("Another contact exists with the email address " + address +
                              ", contact will be skipped");

                return false;
            }

            _emailAddresses.Add(address.Trim().ToLower(CultureInfo.InvariantCulture));

            return true;
        }

        /// <summary>
        /// Fills the structured home address and returns it joined in street, city, state, ZIP,
        /// country order. Finnish uses localized field names; every other language uses the English
        /// names.
        /// </summary>
        private string GetHomeAddress(Fields fields, InternalContact contact)
        {
            _logger.Debug("Adding Home Address");

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
            {
                contact.HomeAddressStreet = GroupWiseItemExporter.GetFieldValue("Osoite (koti)", fields);
                contact.HomeAddressCity = GroupWiseItemExporter.GetFieldValue("Kaupunki (koti)", fields);
                contact.HomeAddressState = GroupWiseItemExporter.GetFieldValue("Osavaltio (koti)", fields);
                contact.HomeAddressCountry = GroupWiseItemExporter.GetFieldValue("Maa (koti)", fields);
                contact.HomeAddressPostCode = GroupWiseItemExporter.GetFieldValue("Postinumero (koti)", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[] { "Osoite (koti)", "Kaupunki (koti)", "Osavaltio (koti)", "Postinumero (koti)", "Maa (koti)" }, fields);
            }

            contact.HomeAddressStreet = GroupWiseItemExporter.GetFieldValue("Home Address", fields);
            contact.HomeAddressCity = GroupWiseItemExporter.GetFieldValue("Home City", fields);
            contact.HomeAddressState = GroupWiseItemExporter.GetFieldValue("Home State", fields);
            contact.HomeAddressCountry = GroupWiseItemExporter.GetFieldValue("Home Country", fields);
            contact.HomeAddressPostCode = GroupWiseItemExporter.GetFieldValue("Home ZIP", fields);
            return GroupWiseItemExporter.GetConcatenatedFieldValues(new[] { "Home Address", "Home City", "Home State", "Home ZIP", "Home Country" }, fields);

        }

        /// <summary>
        /// Like GetHomeAddress, it picks field names by language. The English branch and the
        /// default at the end read the same names, so unlisted languages behave like English.
        /// </summary>
        private string GetWorkAddress(Fields fields, InternalContact contact)
        {
            _logger.Debug("Adding Work Address");

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.English)
            {
                contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Address", fields);
                contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("City", fields);
                contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("State", fields);
                contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Country", fields);
                contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("ZIP Code", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[] { "Address", "City", "State", "ZIP Code", "Country" }, fields);
            }

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.German)
            {
                contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Adresse", fields);
                contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("Ort", fields);
                contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("Bundesland", fields);
                contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Land", fields);
                contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("Postleitzahl", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[] { "Adresse", "Ort", "Bundesland", "Postleitzahl", "Land" }, fields);
            }

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Swedish)
            {
                contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Adress", fields);
                contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("Stad", fields);
                contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("Poststopp", fields);
                contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Land", fields);
                contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("Postnummer", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[] { "Adress", "Stad", "Poststopp", "Postnummer", "Land" }, fields);
            }

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
            {
                contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Osoite", fields);
                contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("Postitoimipaikka", fields);
                contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("Osavaltio", fields);
                contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Maa", fields);
                contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("Postinumero", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[] { "Osoite", "Postitoimipaikka", "Osavaltio", "Postinumero", "Maa" }, fields);
            }
            
            // This branch only returns the joined value from its own field list; the structured
            // work fields are not assigned here.
            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Spanish)
            {
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[] {"siteLocation", "street", "Street", "city", "postalCode", "Postal (Zip) Code", "st", "State or Province", "co"}, fields);
            }

            contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Address", fields);
            contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("City", fields);
            contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("State", fields);
            contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Country", fields);
            contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("ZIP Code", fields);
            return GroupWiseItemExporter.GetConcatenatedFieldValues(new[] { "Address", "City", "State", "ZIP Code", "Country" }, fields);
        }

        /// <summary>
        /// Hands the entry's Fields to AddFields, which releases that object when done.
        /// </summary>
        private void AddUserFields(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            AddFields(contact, addressBookEntry.Fields);
        }

        private void AddUserFields(GroupMember groupMember, InternalContact contact) {
            AddFields(contact, groupMember.Fields);
        }

        /// <summary>
        /// Maps the entry's fields onto the contact, using field names chosen by the language
        /// preference. In most branches a second name is tried when the first gives an empty value.
        /// A language that matches no branch still gets addresses, the address-book comment line
        /// and the book name.
        /// </summary>
        private void AddFields(InternalContact contact, Fields fields)
        {
            _logger.Debug("Adding User Fields");

            try
            {
                if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.English)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Office Phone Number", fields);

                    // Only an empty result triggers the fallback, so a value under the first name
                    // always wins.
                    if (string.IsNullOrEmpty(contact.OfficePhoneNumber))
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Phone Number", fields);

                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Home Phone Number", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Comments", fields);
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("Organization", fields);
                    contact.Title = GroupWiseItemExporter.GetFieldValue("Title", fields);
                    contact.Department = GroupWiseItemExporter.GetFieldValue("Department", fields);

                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Cellular Phone Number", fields);

                    if (string.IsNullOrEmpty(contact.MobilePhoneNumber))
                        contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobile Phone", fields);

                    contact.PagerNumber = GroupWiseItemExporter.GetFieldValue("Pager Number", fields);

                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Office Fax Number", fields);

                    if (string.IsNullOrEmpty(contact.FaxNumber))
                        contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Fax Number", fields);

                    contact.HomeFaxNumber = GroupWiseItemExporter.GetFieldValue("Home Fax Number", fields);
                    contact.OtherPhoneNumber = GroupWiseItemExporter.GetFieldValue("Other Phone Number", fields);
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Personal Web Site", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Office Web Site", fields);
                    // The birthday field is read twice: once parsed to a DateTime, once
                    // reformatted as text. Both use the same culture.
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Birthday", fields), "en-US");

                    contact.Prefix = GroupWiseItemExporter.GetFieldValue("Prefix", fields);
                    contact.Postfix = GroupWiseItemExporter.GetFieldValue("Generation", fields);
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Last Name", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("First Name", fields);
                    contact.MiddleName = GroupWiseItemExporter.GetFieldValue("Middle Name", fields);

                    contact.Manager = GroupWiseItemExporter.GetFieldValue("Manager", fields);
                    contact.Location = GroupWiseItemExporter.GetFieldValue("Mailstop", fields);
                    contact.Profession = GroupWiseItemExporter.GetFieldValue("Profession", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GroupWiseItemExporter.GetFieldValue("Birthday", fields), "en-US");
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Swedish)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer", fields);

                    if (string.IsNullOrEmpty(contact.OfficePhoneNumber))
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer till kontoret", fields);

                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer hem", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Comments", fields);
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("Företag", fields);
                    contact.Title = GroupWiseItemExporter.GetFieldValue("Befattning", fields);
                    contact.Department = GroupWiseItemExporter.GetFieldValue("Avdelning", fields);
                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobiltelefon", fields);
                    contact.PagerNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer till sökare", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Faxnummer", fields);
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Webbplats", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Webbplats (kontor)", fields);

                    contact.TextBirthDay = GetGoogleBirthday(GroupWiseItemExporter.GetFieldValue("Födelsedag", fields), "sv-SE");
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Födelsedag", fields), "sv-SE");

                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Efternamn", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("Förnamn", fields);
                    contact.MiddleName = GroupWiseItemExporter.GetFieldValue("Mellannamn", fields);

                    contact.Location = GroupWiseItemExporter.GetFieldValue("Poststopp", fields);
                    contact.Profession = GroupWiseItemExporter.GetFieldValue("Befattning", fields);
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.German)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer", fields);

                    if (string.IsNullOrEmpty(contact.OfficePhoneNumber))
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer (Büro)", fields);

                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer (Privat)", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Kommentar", fields);
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("Organisation", fields);
                    contact.Title = GroupWiseItemExporter.GetFieldValue("Titel", fields);
                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobiltelefonnummer", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Faxnummer", fields);
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Persönliche Website", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Geschäftliche Website", fields);
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Geburtstag", fields), "de-DE");
                    contact.Prefix = GroupWiseItemExporter.GetFieldValue("Präfix", fields);
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Nachname", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("Vorname", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GroupWiseItemExporter.GetFieldValue("Geburtstag", fields), "de-DE");
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Työpuhelin", fields);

                    if (string.IsNullOrEmpty(contact.OfficePhoneNumber))
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Puhelinnumero", fields);

                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Kotipuhelinnumero", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Comments", fields);
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("Organisaatio", fields);
                    contact.Title = GroupWiseItemExporter.GetFieldValue("Nimike", fields);
                    contact.Department = GroupWiseItemExporter.GetFieldValue("Osasto", fields);
                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Matkapuhelin", fields);

                    if (string.IsNullOrEmpty(contact.MobilePhoneNumber))
                        contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobile Phone", fields);

                    contact.PagerNumber = GroupWiseItemExporter.GetFieldValue("Hakulaitteen numero", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Toimiston faksinumero", fields);
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Oma web-sivusto", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Työpaikan web-sivusto", fields);
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Syntymäpäivä", fields), "fi-FI");
                    contact.Anniversary = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Hääpäivä", fields), "fi-FI");
                    contact.Assistant = GroupWiseItemExporter.GetFieldValue("Avustaja", fields);
                    contact.Prefix = GroupWiseItemExporter.GetFieldValue("Etuliite", fields);
                    contact.Postfix = GroupWiseItemExporter.GetFieldValue("Sukupolvi", fields);
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Sukunimi", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("Etunimi", fields);
                    contact.Manager = GroupWiseItemExporter.GetFieldValue("Hallintaohjelma", fields);
                    contact.Location = GroupWiseItemExporter.GetFieldValue("Sijainti", fields);
                    contact.Profession = GroupWiseItemExporter.GetFieldValue("Ammatti", fields);
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Spanish)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("telephoneNumber", fields);

                    if (string.IsNullOrEmpty(contact.OfficePhoneNumber))
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Office Phone Number", fields);

                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("mobile", fields);

                    if (string.IsNullOrEmpty(contact.MobilePhoneNumber))
                        contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobile Phone", fields);

                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Home Phone Number", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Comments", fields);

                    // These two values are appended to Comments as labelled lines, each starting
                    // on a new line when Comments already has text.
                    var hotelName = GroupWiseItemExporter.GetFieldValue("costCenterDescription", fields);
                    if (!string.IsNullOrEmpty(hotelName)) {
                        if (!string.IsNullOrEmpty(contact.Comments)) {
                            contact.Comments += Environment.NewLine;
                        }

                        contact.Comments += "Hotel Name: " + hotelName;
                    }

                    var hotelCode = GroupWiseItemExporter.GetFieldValue("costCenter", fields);
                    if (!string.IsNullOrEmpty(hotelCode)) {
                        if (!string.IsNullOrEmpty(contact.Comments)) {
                            contact.Comments += Environment.NewLine;
                        }

                        contact.Comments += "Hotel Code: " + hotelCode;
                    }

                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("company", fields);

                    if (string.IsNullOrEmpty(contact.Organisation))
                        contact.Organisation = GroupWiseItemExporter.GetFieldValue("Organization", fields);

                    contact.Title = GroupWiseItemExporter.GetFieldValue("title", fields);

                    if (string.IsNullOrEmpty(contact.Title))
                        contact.Title = GroupWiseItemExporter.GetFieldValue("Title", fields);

                    contact.Department = GroupWiseItemExporter.GetFieldValue("OU", fields);

                    if (string.IsNullOrEmpty(contact.Department))
                        contact.Department = GroupWiseItemExporter.GetFieldValue("Department", fields);

                    contact.PagerNumber = GroupWiseItemExporter.GetFieldValue("Pager Number", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("facsimileTelephoneNumber", fields);

                    if (string.IsNullOrEmpty(contact.FaxNumber))
                        contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Fax Number", fields);

                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Personal Web Site", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Office Web Site", fields);

                    contact.TextBirthDay = GetGoogleBirthday(GroupWiseItemExporter.GetFieldValue("Birthday", fields), "en-US");
                    contact.VoipNumber = GroupWiseItemExporter.GetFieldValue("weltavikSkypeID", fields);
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Birthday", fields), "en-US");

                    contact.Prefix = GroupWiseItemExporter.GetFieldValue("Prefix", fields);
                    contact.Postfix = GroupWiseItemExporter.GetFieldValue("Generation", fields);
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Last Name", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("First Name", fields);
                    contact.MiddleName = GroupWiseItemExporter.GetFieldValue("Middle Name", fields);

                    contact.Manager = GroupWiseItemExporter.GetFieldValue("Manager", fields);
                    contact.Location = GroupWiseItemExporter.GetFieldValue("Mailstop", fields);
                    contact.Profession = GroupWiseItemExporter.GetFieldValue("Profession", fields);
                }

                // Addresses are computed after the language branch, so they run for every language
                // and may overwrite the structured address fields.
                contact.HomeAddress = GetHomeAddress(fields, contact);
                contact.WorkAddress = GetWorkAddress(fields, contact);

                // Example: Comments "VIP" in book "Sales" becomes "VIP", a newline, then "Address
                // Book: Sales". The real book name is used here even when AddressBook holds the
                // token.
                if (!string.IsNullOrEmpty(contact.Comments))
                {
                    contact.Comments += Environment.NewLine;
                }
                contact.Comments += "Address Book: " + _addressBook.Name;
                contact.AddressBook = _addressBookName;
            }
            finally
            {
                // Fields is released here, so callers must not use that Fields object after
                // AddFields returns.
                ComObjectReleaseUtil.Release(ref fields);
            }
        }

        /// <summary>
        /// Parses the birthday in the given culture, for example "31.12.1980" with de-DE or
        /// "12/31/1980" with en-US. Empty or unparseable text returns the epoch value from
        /// DateTimeUtility instead of throwing.
        /// </summary>
        private DateTime GetRawBirthday(string groupWiseBirthDay, string locale)
        {
            if (string.IsNullOrEmpty(groupWiseBirthDay)) {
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
        /// Returns the birthday as "yyyy-MM-dd", for example "12/31/1980" with en-US gives
        /// "1980-12-31". Empty text, parse failures and DateTime.MinValue all give an empty string.
        /// </summary>
        private string GetGoogleBirthday(string groupWiseBirthDay, string locale)
        {
            _logger.Debug("Adding Birthday");

            if (string.IsNullOrEmpty(groupWiseBirthDay))
            {
                return string.Empty;
            }

            try
            {
                var dateTime = DateTime.Parse(groupWiseBirthDay, new CultureInfo(locale));

                if (dateTime == DateTime.MinValue)
                {
                    return string.Empty;
                }

                // Formatting with a fixed culture keeps the separators and digits the same
                // whatever locale was used to parse.
                return dateTime.ToString("yyyy-MM-dd", new CultureInfo("en-US"));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Tests whether the cache already holds a group under this entry's derived id.
        /// </summary>
        private bool GroupExists(AddressBookEntry4 addressBookEntry)
        {
            var group = new InternalGroup(_configuration, _userId) {Id = GetContactId(addressBookEntry)};

            return group.Exists();
        }

        private bool ProcessContactGroup(AddressBookEntry4 addressBookEntry,
            InternalContact.ContactType contactType,
            UserStatistics statistics)
        {
            return ProcessContactGroup(addressBookEntry, contactType, statistics, 0);
        }

        /// <summary>
        /// Saves the group, outside system mode, then processes each member. An exception from any
        /// member retries the whole group, re-saving it and reprocessing every member, for six
        /// attempts in all before rethrowing. Each attempt fetches and releases its own member
        /// collection.
        /// </summary>
        private bool ProcessContactGroup(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, UserStatistics statistics, int retryCount)
        {
            GroupMembers groupMembers = null;
            try
            {
                var group = new InternalGroup(_configuration, _userId) {UserId = _userId};
                group.Id = GetContactId(addressBookEntry);
                group.Name = addressBookEntry.DisplayName;
                group.AddressBook = _addressBookName; 
                // In system mode no group record is written, but members are still walked, so
                // contact members can still be exported on demand.
                if (!_processSystemAddressBook)
                {
                    group.Save();
                }

                groupMembers = addressBookEntry.Members;

                // Members are 1-based like the other GroupWise collections.
                for (var i = 1; i < groupMembers.Count + 1; i++)
                {
                    var member = groupMembers.Item(i);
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
                        // The member is released whether it succeeded or threw, before the
                        // exception reaches the retry logic.
                        ComObjectReleaseUtil.Release(ref member);
                    }
                }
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
                ComObjectReleaseUtil.Release(ref groupMembers);
            }
        }

        /// <summary>
        /// Links one member to its group. Contacts resolve through GetGroupMemberContactId, which
        /// may export them. Nested contact lists use their derived group id with IsGroup set. Other
        /// member types are ignored.
        /// </summary>
        private void ProcessGroupMember(UserStatistics statistics, InternalGroup group, GroupMember member) {
            if (member.ObjType == AddressTypeConstants.AddressTypeContact ||
                (member.ObjType == AddressTypeConstants.AddressTypeContactList)) {
                var groupMember = new InternalGroupMember(_configuration, _userId) {
                    UserId = _userId,
                    GroupId = @group.Id,
                    GroupName = @group.Name
                };

                if (member.ObjType == AddressTypeConstants.AddressTypeContact) {
                    groupMember.IsGroup = false;
                    groupMember.MemberId = GetGroupMemberContactId(member, statistics);
                }
                else {
                    groupMember.IsGroup = true;
                    groupMember.MemberId = GetGroupMemberGroupId(member);
                }

                if (!_processSystemAddressBook)
                {
                    // An unresolved member is not saved, so the group simply lacks it. Nothing is
                    // recorded in the statistics for it.
                    if (groupMember.MemberId != null)
                    {
                        groupMember.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Turns the field value into text, takes its ASCII bytes and Base64-encodes them. Example:
        /// "AB" gives bytes 0x41 0x42 and the id "QUI=". Characters outside ASCII become "?" before
        /// encoding. A null value returns "0".
        /// </summary>
        public string GetAddressBookEntryId(object fieldValue)
        {
            if (fieldValue == null)
                return "0";

            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(fieldValue.ToString()));
        }

        /// <summary>
        /// Reads the account's last-error property for failure reasons. Any exception from the COM
        /// call returns an empty string, which ProcessAddressBookEntry treats as "nothing to add".
        /// </summary>
        private string GetLastError()
        {
            try
            {
                return _account.get_AccountProperty(AccountPropertiesConstants.AccountPropertyLastError);
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
