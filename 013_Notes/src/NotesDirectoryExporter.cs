/*
 * Exports a migrating user's Notes contacts and groups, including group membership links.
 * ExportAddressBooks picks the address-book passes from the configured AddressBookMigration mode
 * and hands each one a per-database callback. The user-database callback exports people first and
 * groups second. Each exported group resolves its members through FindContactOrGroup, which can
 * export a missing contact or nested group through ExportContactDocument or ExportGroupDocument.
 * The two processed-id sets are shared by every pass on one instance and tell the member lookups
 * whether an id has already been exported.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using Domino;
using NLog;
using System;
using System.Collections.Generic;
using mireza.Migration.Notes;
using DocumentFilter = mireza.Migration.Notes.DocumentFilter;
namespace mireza.Migration.Notes;

/// <summary>
/// Keeps per-instance export state across every address book handled by one ExportAddressBooks
/// call, so the same instance should serve one user's run.
/// </summary>
internal sealed class NotesDirectoryExporter : CalendarImporterBase {

    /// <summary>
    /// Member lookups return a contact or group id only when it is in one of these sets, so
    /// resolution depends on what has already been exported.
    /// </summary>
    private HybridSet<string> _processedContacts; // Processed Contacts
    private HybridSet<string> _processedGroups; // Processed Groups

    /// <summary>
    /// Initializes a new instance of the <see cref="NotesDirectoryExporter" /> class.
    /// </summary>
    /// <param name="configuration">Configuration</param>
    /// <param name="notesSession">Notes Session to be used</param>
    /// <param name="user">User to be imported</param>
    /// <param name="migrationStatistics">Statistics of migration progress</param>
    /// <param name="importMonitor">Event Handler for outside progress monitoring</param>
    public NotesDirectoryExporter(Configuration configuration, NotesSession notesSession, UserConfiguration user, UserStatistics migrationStatistics, IImportMonitor importMonitor) :
        base(configuration) {
        // ju holds the Notes session, js the statistics counters and jt the monitor; the export
        // methods below read ju and js.
        this.ju = notesSession;
        this._user = user;
        this._userId = user.ImportName;
        this.js = migrationStatistics;
        this.jt = importMonitor;
        // Both sets start empty for each new exporter, so a second instance does not see ids
        // processed by the first.
        this._processedContacts = new HybridSet<string>(true);
        this._processedGroups = new HybridSet<string>(true);
    }
    /// <summary>
    /// Every instance shares one static logger under the "GroupMember" category name.
    /// </summary>
    private static Logger _logger = LogManager.GetLogger("GroupMemberExport");

    /// <summary>
    /// Exports contacts and groups from the address books
    /// </summary>
    /// <param name="files">Address book files to be processed</param>
    public void ExportAddressBooks(string[] files) {
        // The three mode checks are independent, so one mode can run more than one pass, and they
        // run in order. MergeAllAddressbookAndContacts runs all three, MergePrivateContacts runs
        // the second and third, and LocalFilesOnly runs only the second.
        try {
            // This call happens before any pass, so it runs even when the mode selects no pass at
            // all.
            ItemExporterBase.SaveAddressBook(this._configuration, this._userId, "GroupMembers");
            if ((this._configuration.NotesAddressBookMigration == AddressBookMigration.UserDatabaseAndLocalFiles)
                || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergeContactsIntoEachAddressBook)
                || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergeContactsIntoMailContacts)
                || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergeAllAddressbookAndContacts)) {
                // This pass takes only the configured user database, not the given files, and
                // exports both its people and its groups.
                jv(new string[] { this._configuration.NotesUserDatabase }, ImportMode.Contacts, this.ExportFromUserDatabase);
            }

            if ((this._configuration.NotesAddressBookMigration == AddressBookMigration.LocalFilesOnly)
                || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergePrivateContacts)
                || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergeAllAddressbookAndContacts)) {
                // The given files go through the same user-database callback, so each file is read
                // with the configured people and group views.
                jv(files, ImportMode.Contacts, this.ExportFromUserDatabase);
            }

            if ((this._configuration.NotesAddressBookMigration == AddressBookMigration.MergePublicContacts)
                || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergePrivateContacts)
                || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergeAllAddressbookAndContacts)) {
                // Here the files are read through the "($All)" view instead, and contacts only; no
                // group documents are exported in this pass.
                jv(files, ImportMode.Contacts, this.ExportFromAddressBook);
            }
        }
        catch (ExportStopException ex) {
            // Only a stop request is logged here, and it is rethrown so the caller still sees it;
            // other exceptions pass through unlogged.
            _logger.Warn(ex, "Processing aborted as requested.");
            throw;
        }
    }

    #region Internal
    /// <summary>
    /// Export contacts from an Address Book
    /// </summary>
    /// <param name="database">Notes Database</param>
    /// <param name="fileName">Database File Name</param>
    private void ExportFromAddressBook(NotesDatabase database, string fileName) {
        _logger.Debug("Exporting groups from Address Book: " + database.Title);
        // The mode test repeats the one guarding the third pass in ExportAddressBooks, so calls
        // made through that pass always meet it.
        if ((this._configuration.NotesAddressBookMigration == AddressBookMigration.MergePublicContacts)
            || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergePrivateContacts)
            || (this._configuration.NotesAddressBookMigration == AddressBookMigration.MergeAllAddressbookAndContacts)) {
            // CreateContact is passed as the contact factory, which builds each contact through
            // ExportHelper.fk.
            jx(database, "($All)", this.ExportContactDocument, ImportMode.Contacts, this.CreateContact, null);
        }
    }

    /// <summary>
    /// Used for both the configured user database and the given files, depending on the mode.
    /// </summary>
    private void ExportFromUserDatabase(NotesDatabase database, string fileName) {
        _logger.Debug("Exporting contacts from user database: " + database.Title);
        // People are exported before groups, so when groups resolve their members, contacts from
        // this database are already in _processedContacts and match without a second export.
        jx(database, this._configuration.NotesPeopleView, this.ExportContactDocument, ImportMode.Contacts, this.CreateContact, null);
        jx(database, this._configuration.NotesGroupsView, this.ExportGroupDocument, ImportMode.Group, null, null);
    }

    /// <summary>
    /// Processes the specified group
    /// </summary>
    /// <param name="groupDatabase">Notes Database</param>
    /// <param name="group">Group to be processed</param>
    /// <param name="groupMembers">Members of the group</param>
    private void ProcessGroupMembers(NotesDatabase groupDatabase, InternalGroup group, List<string> groupMembers) {
        _logger.Debug("Processing group: " + group.Name + " from: " + groupDatabase.Title);
        // A null or empty member list returns before any database or view is opened, so nothing
        // needs releasing.
        if ((groupMembers == null) || (groupMembers.Count == 0)) {
            return;
        }

        NotesName groupMemberName = null;
        string groupMemberId;

        NotesDatabase mailFile = null;
        NotesView lookupPeopleInDirectory = null;
        NotesView lookupGroupsInDirectory = null;
        NotesView lookupPeopleInContext = null;
        NotesView lookupGroupsInContext = null;

        try {
            // The database name is built from the configured server address and user database;
            // when no database comes back, only the group's own database is searched.
            mailFile = this.jw(string.Format("names.nsf|{0}|{1}|!!Names.nsf", this._configuration.NotesServerAddress, this._configuration.NotesUserDatabase), ImportMode.Contacts);

            if (mailFile != null) {
                lookupPeopleInDirectory = mailFile.GetView(this._configuration.NotesPeopleView);
                lookupGroupsInDirectory = mailFile.GetView(this._configuration.NotesGroupsView);
            } else {
                _logger.Warn("PABs are not supported.");
            }

            // These views come from the database the group was read from and are searched first
            // for every member.
            lookupPeopleInContext = groupDatabase.GetView(this._configuration.NotesPeopleView);
            lookupGroupsInContext = groupDatabase.GetView(this._configuration.NotesGroupsView);

            _logger.Debug("Resolving Group Members...");

            // One try block wraps the whole loop, so an error on one member ends resolution of the
            // remaining members of this group, and the group itself stays saved.
            foreach (string groupMemberValue in groupMembers) {
                if (!string.IsNullOrEmpty(groupMemberValue)) {
                    _logger.Debug("Resolving Group Member: " + groupMemberValue);

                    // The member value is parsed into a Notes name. Its abbreviated form is the
                    // key for both lookup views, and its Addr821 part is the fallback internet
                    // address.
                    groupMemberName = this.ju.CreateName(groupMemberValue, string.Empty);

                    if (groupMemberName == null) {
                        _logger.Warn("Could not resolve group member: " + groupMemberValue);
                        continue;
                    } else {
                        _logger.Debug("Found Group Member: " + groupMemberName.Abbreviated + " in ");
                    }

                    // memberIsGroup is set false before each member. A failed FindContactOrGroup
                    // also sets it false, so a member reaching the internet-address step is always
                    // saved as a non-group.
                    bool memberIsGroup;
                    groupMemberId = null;
                    memberIsGroup = false;

                    // Lookup in perspective database
                    if (lookupPeopleInContext != null) {
                        // allUsers is false here, so a person found in this database is accepted
                        // only if already exported; a group found here is still exported on
                        // demand.
                        groupMemberId = this.FindContactOrGroup(groupDatabase, lookupPeopleInContext, lookupGroupsInContext, groupMemberName, false, out memberIsGroup);
                        if (groupMemberId != null) {
                            this.SaveGroupMember(group, groupMemberId, memberIsGroup);
                            continue;
                        }
                    }

                    // Lookup in directory (mailfile)
                    if (this._configuration.NotesExportAllGroupMembers && (lookupPeopleInDirectory != null)) {
                        // The directory is searched only when NotesExportAllGroupMembers is on.
                        // There a person not yet exported is exported first, but it is still
                        // written into the group's database context.
                        groupMemberId = this.FindContactOrGroup(groupDatabase, lookupPeopleInDirectory, lookupGroupsInDirectory, groupMemberName, true, out memberIsGroup);

                        if (groupMemberId != null) {
                            this.SaveGroupMember(group, groupMemberId, memberIsGroup);
                            continue;
                        }
                    }

                    // This is the last resort. A member whose Addr821 is a valid email becomes an
                    // internet contact keyed as "<address>|<import name>", and a member matching
                    // none of the three steps is dropped without a saved link.
                    if ((groupMemberName.Addr821 != null) && StringUtil.IsValidEmail(groupMemberName.Addr821)) {
                        // Lookup email address
                        groupMemberId = this.ExportInternetContact(groupMemberName.Addr821, groupMemberName.Abbreviated);

                        if (groupMemberId != null) {
                            this.SaveGroupMember(group, groupMemberId, memberIsGroup);
                            continue;
                        }
                    }
                }
            }
        }
        catch (Exception ex) {
            // Thread and stop exceptions must reach the caller to end the run; any other error is
            // only logged as a warning for this group.
            if ((ex is ImportThreadException) || (ex is ExportStopException)) {
                throw;
            }
            _logger.Warn(ex, "Could not process group: " + group.Name + " - Error: " + ex.Message);
        }
        finally {
            // The four views and the opened mail file are released here even after an error.
            // groupDatabase belongs to the caller and is not released.
            if (lookupPeopleInContext != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(lookupPeopleInContext);
            }

            if (lookupPeopleInDirectory != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(lookupPeopleInDirectory);
            }

            if (lookupGroupsInDirectory != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(lookupGroupsInDirectory);
            }

            if (lookupGroupsInContext != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(lookupGroupsInContext);
            }

            // The mail file is released last, after the views taken from it.
            if (mailFile != null) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(mailFile);
            }
        }
    }

    /// <summary>
    /// Saves the group member relationship
    /// </summary>
    /// <param name="group">Group being processed</param>
    /// <param name="groupMemberId">ID of the group member</param>
    /// <param name="isGroup">if set to <c>true</c> [is group].</param>
    private void SaveGroupMember(InternalGroup group, string groupMemberId, bool isGroup) {
        // Each call saves one new link record tying a member id to the group's id and name under
        // the migrating user. Duplicate calls are not checked here.
        InternalGroupMember groupMember = new InternalGroupMember(this._configuration, this._userId);
        groupMember.UserId = this._userId;
        groupMember.GroupId = group.Id;
        groupMember.GroupName = group.Name;
        groupMember.IsGroup = isGroup;
        groupMember.MemberId = groupMemberId;
        groupMember.Save();
    }

    /// <summary>
    /// Finds the contact or group by.
    /// </summary>
    /// <param name="disposableDatabase">Database to search in</param>
    /// <param name="lookupPeopleView">Lookup view for persons</param>
    /// <param name="lookupGroupsView">Lookup view for groups</param>
    /// <param name="groupMemberName">Name of the group member.</param>
    /// <param name="allUsers">if set to <c>true</c> all users.</param>
    /// <param name="isGroup">if set to <c>true</c> [is group].</param>
    /// <returns>The user id</returns>
    private string FindContactOrGroup(NotesDatabase disposableDatabase, NotesView lookupPeopleView, NotesView lookupGroupsView, NotesName groupMemberName, bool allUsers, out bool isGroup) {
        // Returns the id of an exported contact or group matching the member's abbreviated name,
        // or null. isGroup tells which of the two the id is.
        NotesDocument lookupDocument = null;

        try {
            // The people view is searched first. Only when no person matches is the groups view
            // tried, so a name matching both is always treated as a person.
            lookupDocument = lookupPeopleView.GetDocumentByKey(groupMemberName.Abbreviated, true);

            if (lookupDocument != null) {
                // contact in directory
                _logger.Debug("Verifying Notes Name Match");
                // The id is derived from the found document and checked against
                // _processedContacts, the same set ExportContactDocument checks through
                // ContinueMigration.
                string id = ExportHelper.fi(lookupDocument, this._userId);
                if (this._processedContacts.Contains(id)) {
                    _logger.Debug("Found notes id in database");
                    isGroup = false;
                    return id;
                }

                // With allUsers false, a person not yet processed is not exported, and the method
                // falls through to return null.
                if (allUsers) {
                    _logger.Debug("Attempting to add missing user from directory");
                    // The contact is exported on demand. The set is then checked again, so the id
                    // is returned only if it is in the set after this attempt.
                    this.ExportContactDocument(disposableDatabase, lookupDocument, this._configuration.NotesPeopleView, this.CreateContact);

                    if (this._processedContacts.Contains(id)) {
                        _logger.Debug("Found previously missing notes id in database");
                        isGroup = false;
                        return id;
                    }
                }
            } else {
                // maybe a group
                lookupDocument = lookupGroupsView.GetDocumentByKey(groupMemberName.Abbreviated, true);

                // Unlike the person branch, a found group is exported on demand whatever allUsers
                // is.
                if (lookupDocument != null) {
                    _logger.Debug("Verifying Notes Group Match");
                    string id = ExportHelper.fh(lookupDocument, this._userId);
                    if (this._processedGroups.Contains(id)) {
                        _logger.Debug("Found previously missing notes id in database");
                        isGroup = true;
                        return id;
                    }

                    // not yet processed
                    _logger.Debug("Attempting to add missing group");
                    // Exporting the group here runs ProcessGroupMembers for it, so nested groups
                    // are resolved recursively before this call returns.
                    this.ExportGroupDocument(disposableDatabase, lookupDocument, this._configuration.NotesGroupsView, null);
                    if (this._processedGroups.Contains(id)) {
                        _logger.Debug("Found previously missing notes id in database");
                        isGroup = true;
                        return id;
                    }
                }
            }
        }
        catch (Exception ex2) {
            if ((ex2 is ImportThreadException) || (ex2 is ExportStopException)) {
                throw;
            }
            // Errors other than thread or stop exceptions are logged and the member counts as not
            // found, so the caller moves on to its next lookup step.
            _logger.Warn("Error while verifying " + groupMemberName.Abbreviated + " Error: " + ex2.Message);
        }

        _logger.Debug("Not found");
        // Every path that does not return an id, including errors, reaches here and reports a
        // non-group null result.
        isGroup = false;

        return null;
    }

    /// <summary>
    /// Process a single Notes Group
    /// </summary>
    /// <param name="disposableDatabase">Current Notes Database</param>
    /// <param name="contactDocument">Contact Document to be processed</param>
    /// <param name="fileName">File to be processed</param>
    /// <param name="exportMethod">Method to be called for export</param>
    /// <returns>Returns true, if the contact was processed, otherwise false</returns>
    public bool ExportGroupDocument(NotesDatabase disposableDatabase, NotesDocument contactDocument, string fileName, FieldValueGetter exportMethod) {
        // determine unique id
        string userId = ExportHelper.fh(contactDocument, this._userId);
        // The id comes from ExportHelper.fh and is the key used for the processed-groups check,
        // the result record and the existence check.
        _logger.Debug("Checking groupId: " + userId);

        // Check if item has already been imported
        if (!ItemExporterBase.ContinueMigration(this._configuration, userId, this._processedGroups, MessageType.Group, this.js, this._userId)) {
            // When ContinueMigration declines the id, the group is skipped with no result record,
            // statistics change or member processing.
            return false;
        }

        // The result record is created before the try, so the catch below can store the error
        // against it.
        ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(this._configuration, userId, this._userId, MessageType.Group);

        InternalGroup group;
        bool processed = false;

        try {
            // A group already in the store is never rebuilt or re-linked. It is marked ItemExists,
            // but that result is not saved and no counter changes.
            bool alreadyExists = this.GroupExists(userId, this._userId);

            if (!alreadyExists) {
                List<string> groupMembers = null;
                // The group is saved only when both the group and its member list come back
                // non-null. An empty list still saves the group, and ProcessGroupMembers then
                // returns at once.
                group = ExportHelper.fj(this._configuration, this.ju, contactDocument, userId, this._userId, out groupMembers);

                if ((group != null) && (groupMembers != null)) {
                    itemResult.Details = string.Format("Saved {0}", group.Name);
                    group.Save();

                    // increase import counter
                    this.jr++;

                    // Members are resolved after group.Save and after jr is raised, so a nested
                    // lookup that reaches this group again finds it stored and skips it.
                    this.ProcessGroupMembers(disposableDatabase, group, groupMembers);
                    processed = true;
                }
            } else {
                itemResult.Code = (int)ItemResultEntryExportCodes.ItemExists;
                itemResult.Reason = "Skipped, because item already exists.";
            }

            // Only a processed group saves its result record and counts as a success.
            if (processed) {
                // Save the result
                itemResult.Save(true);

                // Updating Statistics
                this.js.GroupExportSuccess += 1;
            }

            return processed;
        }
        catch (ImportThreadException) {
            // Thread exceptions pass through untouched; every other exception counts as a group
            // failure, stores an item error and returns false.
            throw;
        }
        catch (Exception ex) {
            this.js.GroupExportFailure += 1;
            ItemExporterBase.SaveItemError(itemResult, this._userId, userId, MessageType.Group, ex);
            return false;
        }
    }

    /// <summary>
    /// Creates a contact from a single Notes document
    /// </summary>
    /// <param name="contactDocument">Contact Document to be processed</param>
    /// <param name="uniqueId">Unique Id of the contact</param>
    /// <returns>The created contact</returns>
    private InternalContact CreateContact(NotesDocument contactDocument, string uniqueId) {
        // Used as the FieldValueGetter for contact passes; ExportContactDocument calls it with the
        // document and its derived unique id.
        return ExportHelper.fk(this._configuration, this.ju, contactDocument, uniqueId, this._userId);
    }

    /// <summary>
    /// Process a single Notes Contact
    /// </summary>
    /// <param name="disposableDatabase">Current Notes Database</param>
    /// <param name="contactDocument">Contact Document to be processed</param>
    /// <param name="fileName">File to be processed</param>
    /// <param name="exportMethod">Method to be called for export</param>
    /// <returns>Returns true, if the contact was processed, otherwise false</returns>
    public bool ExportContactDocument(NotesDatabase disposableDatabase, NotesDocument contactDocument, string fileName, FieldValueGetter exportMethod) {
        // determine unique id
        string userId = ExportHelper.fi(contactDocument, this._userId);
        // The id comes from ExportHelper.fi, the same derivation FindContactOrGroup uses, so the
        // two agree on contact ids.
        _logger.Debug("Checking contactId: " + userId);

        // Check if item has already been imported
        if (!ItemExporterBase.ContinueMigration(this._configuration, userId, this._processedContacts, MessageType.Contact, this.js, this._userId)) {
            // A declined id returns false at once, with no result record and no statistics change.
            return false;
        }

        ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(this._configuration, userId, this._userId, MessageType.Contact);

        bool processed = false;
        try {
            // An existing contact is marked ItemExists but not saved again; that result is not
            // saved and the method returns false.
            bool alreadyExists = this.ContactExists(userId, this._userId);

            if (!alreadyExists) {
                // With no exportMethod, ExportHelper.fk is called with the same arguments
                // CreateContact passes, so both routes build the contact the same way. A non-null
                // exportMethod must return an InternalContact or the cast throws, which the
                // general catch records as a failure.
                InternalContact contact = exportMethod != null ? (InternalContact)exportMethod.Invoke(contactDocument, userId) : ExportHelper.fk(this._configuration, this.ju, contactDocument, userId, this._userId);

                if (contact != null) {
                    itemResult.Details = string.Format("Saved {0}", contact.DisplayName);
                    contact.Save();

                    // increase import counter
                    this.jr++;

                    processed = true;
                }
            } else {
                itemResult.Code = (int)ItemResultEntryExportCodes.ItemExists;
                itemResult.Reason = "Skipped, because item already exists.";
            }

            // Only a newly saved contact saves its result record and counts as a success.
            if (processed) {
                // Save the result
                itemResult.Save(true);

                // Updating Statistics
                this.js.ContactExportSuccess += 1;
            }

            return processed;
        }
        catch (ImportThreadException) {
            throw;
        }
        catch (Exception ex) {
            // Any failure other than a thread exception counts as a contact failure, stores an
            // item error and returns false.
            this.js.ContactExportFailure += 1;
            ItemExporterBase.SaveItemError(itemResult, this._userId, userId, MessageType.Contact, ex);
            return false;
        }
    }

    /// <summary>
    /// Returns the contact's id whether it was just saved or already existed, so the caller can
    /// link the member either way; it returns null only when an error was caught.
    /// </summary>
    public string ExportInternetContact(string address, string displayName) {
        // The id joins the address and the import name with "|". The same address exported for two
        // different users therefore gives two distinct contacts.
        string userId = string.Format("{0}|{1}", address, this._userId);

        _logger.Debug("Checking contactId: " + userId);

        ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(this._configuration, userId, this._userId, MessageType.Contact);

        bool processed = false;
        try {
            // There is no ContinueMigration check here, so only the stored-contact test stops a
            // duplicate address from being saved again.
            bool alreadyExists = this.ContactExists(userId, this._userId);

            if (!alreadyExists) {

                // This ExportHelper.fk overload builds the contact from the address and display
                // name alone, with no Notes document.
                InternalContact contact = ExportHelper.fk(this._configuration, this.ju, userId, address, displayName, this._userId);

                if (contact != null) {
                    itemResult.Details = string.Format("Saved {0}", displayName);
                    contact.Save();

                    // increase import counter
                    this.jr++;

                    processed = true;
                }
            } else {
                itemResult.Code = (int)ItemResultEntryExportCodes.ItemExists;
                itemResult.Reason = "Skipped, because item already exists.";
            }

            if (processed) {
                // Save the result
                itemResult.Save(true);

                // Updating Statistics
                this.js.ContactExportSuccess += 1;
            }

            // Reached both after a save and for an existing contact. The result record and success
            // counter change only in the save case.
            return userId;
        }
        catch (ImportThreadException) {
            throw;
        }
        catch (Exception ex) {
            this.js.ContactExportFailure += 1;
            ItemExporterBase.SaveItemError(itemResult, this._userId, userId, MessageType.Contact, ex);
            // A null return tells ProcessGroupMembers that no link can be saved for this member.
            return null;
        }
    }

    /// <summary>
    /// Determine, if the contact has already been imported
    /// </summary>
    /// <param name="uniqueId">Unique Id</param>
    /// <param name="userId">User Id to be imported</param>
    /// <returns>Returns true, if the item was previously already imported, otherwise false</returns>
    private bool ContactExists(string uniqueId, string userId) {
        // A throwaway contact carrying only the id is built so its Exists check can be asked for
        // that id under the given user.
        InternalContact lookupContact = new InternalContact(this._configuration, userId);
        lookupContact.Id = uniqueId;
        return lookupContact.Exists();
    }

    /// <summary>
    /// Determine, if the group has already been imported
    /// </summary>
    /// <param name="uniqueId">Unique Id</param>
    /// <param name="userId">User Id to be imported</param>
    /// <returns>Returns true, if the item was previously already imported, otherwise false</returns>
    private bool GroupExists(string uniqueId, string userId) {
        // Same pattern as ContactExists, asked against the group store.
        InternalGroup lookupGroup = new InternalGroup(this._configuration, userId);
        lookupGroup.Id = uniqueId;
        return lookupGroup.Exists();
    }
    #endregion
}
