/*
 * Exports a user's Notes address books as internal contacts, groups and group-membership records.
 * ExportAddressBooks picks which databases to walk from the configured address book mode: the
 * server's user directory, the user's mail databases, or both. It hands each database to
 * ExportAddressBook or ExportSingleAddressBook, which feed every view document to ExportContact or
 * ExportGroup. A newly created group sends its member names to UpdateGroups, which resolves them
 * through MatchName and may export further contacts or groups on the way. MatchName reads the same
 * two hash sets that ExportContact and ExportGroup pass to ContinueMigration, so an item reached
 * twice is treated as handled.
 */
using Domino;
using NLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Notes;
namespace mireza.Migration.Notes;

// Exports Notes address books as contacts, groups and group memberships.
internal sealed class AddressBookExporter : NotesExporterBase
{
    #region Private Fields
    /// <summary>
    /// Holds contact identities in the FormatDocumentLink form; MatchName accepts a person as a
    /// group member only once that person's identity is in this set.
    /// </summary>
    private HybridSet<string> _contactHashes;
    /// <summary>
    /// Holds group identities in the FormatDocumentPath form, the same form ExportGroup uses, so
    /// MatchName's Contains checks compare like with like.
    /// </summary>
    private HybridSet<string> _groupHashes;
    #endregion

    #region Constructor / Destructor

    /// <summary>
    /// Fills the base-class state (Session, Statistics, ImportMonitor) that the export methods
    /// read, and creates one pair of hash sets per exporter instance.
    /// </summary>
    public AddressBookExporter(Configuration config, NotesSession session, UserConfiguration user, UserStatistics stats,
        IImportMonitor monitor) : base(config)
    {
        Session = session;
        _user = user;
        // The import name is built into every identity this class produces (document links,
        // document paths and Address_ ids), so the same Notes document yields distinct ids for
        // different users.
        _userId = user.ImportName;
        Statistics = stats;
        ImportMonitor = monitor;
        _contactHashes = new HybridSet<string>(true);
        _groupHashes = new HybridSet<string>(true);
    }
    #endregion

    #region Private Static Fields
    private static Logger _log = LogManager.GetLogger(nameof(AddressBookExporter));
    #endregion

    #region Public Methods

    /// <summary>
    /// Each mode runs one or more of three passes. For example, MailsAndOnlineContacts matches all
    /// three conditions: the server directory is read, then every mail database is walked through
    /// the people and group views, and then walked again through its Contacts view. Mails runs only
    /// the second pass, and NoMails only the first.
    /// </summary>
    public void ExportAddressBooks(string[] mailPaths)
    {
        try
        {
            // Runs once before any database is opened, so the address-book record exists before
            // items are exported.
            ItemExporterBase.SaveAddressBook(_configuration, _userId, "CallBackSaveBooks");
            // The directory is addressed in the server!!file form, which the database-opening code
            // splits into a server name and a file name.
            if (_configuration.NotesAddressBookMigration == AddressBookMigration.NoMails ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.NoMailsOnlineContacts ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.NoMailsOnlineContactsOnlineAddressBook ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndOnlineContacts ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndOnlineContactsOnlineAddressBook)
            {
                // Public and or interal users
                InvokeForEachDatabase(new[] {_configuration.NotesServerAddress + "!!" + _configuration.NotesUserDatabase},
                    ImportScope.Contacts, ExportAddressBook);
            }

            if (_configuration.NotesAddressBookMigration == AddressBookMigration.Mails ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndOnlineContacts ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndOnlineContactsOnlineAddressBook)
            {
                InvokeForEachDatabase(mailPaths, ImportScope.Contacts, ExportAddressBook);
            }

            if (_configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndMailContacts ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndOnlineContacts ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndOnlineContactsOnlineAddressBook)
            {
                InvokeForEachDatabase(mailPaths, ImportScope.Contacts, ExportSingleAddressBook);
            }
        }
        catch (NotesExporterException e)
        {
            // Only NotesExporterException is logged here, and it is still rethrown so the caller
            // sees that no address book was migrated; other exceptions pass through unlogged.
            _log.Warn(e, "Unable to access address book - No address book migration performed");
            throw;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Re-checks the same modes as the caller's third pass and reads the fixed "Contacts" view of a
    /// mail database, not the configured people view.
    /// </summary>
    private void ExportSingleAddressBook(NotesDatabase session, string passphrase)
    {
        _log.Debug("Export_Addresslisten_Init: {0}", session.Title);

        if (_configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndMailContacts ||
            _configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndOnlineContactsOnlineAddressBook ||
            _configuration.NotesAddressBookMigration == AddressBookMigration.MailsAndOnlineContacts)
        {
            ExportViewDocuments(session, "Contacts", ExportContact, ImportScope.Contacts, ToContactConversion,
                null);
        }
    }

    /// <summary>
    /// People are exported before groups. MatchName, when called on the local book with addContact
    /// false, accepts a person only if that person is already in _contactHashes.
    /// </summary>
    private void ExportAddressBook(NotesDatabase session, string passphrase)
    {
        _log.Debug("Export_Addresslisten_Init: {0}", session.Title);
        // person records
        ExportViewDocuments(session, _configuration.NotesPeopleView, ExportContact, ImportScope.Contacts, ToContactConversion,
            null);
        // group records
        ExportViewDocuments(session, _configuration.NotesGroupsView, ExportGroup, ImportScope.Groups,
            null, null);
    }

    /// <summary>
    /// Resolves each member name in a fixed order and stops at the first match. It tries the local
    /// people and group views first. Next, if NotesExportAllGroupMembers is set and the directory
    /// opened, it tries the directory views with addContact true, which can export the person or
    /// group there and then. Last, it falls back to a plain contact built from the member's SMTP
    /// address. A null or empty list returns before any database is opened.
    /// </summary>
    private void UpdateGroups(NotesDatabase session, InternalGroup group, List<string> memberNames)
    {
        _log.Debug("UpdateGroups: {0} - {1}", group.Name, session.Title);

        if (memberNames == null || memberNames.Count == 0)
        {
            return;
        }

        // Look for the member DLs

        NotesName notesName = null;
        NotesView peopleView = null;
        NotesDatabase adminSession = null;
        NotesView adminPeopleView = null;
        NotesView adminGroupView = null;
        NotesView groupView = null;
        try
        {
            // The directory is reopened for every group. If it cannot be opened, the method does
            // not stop: members can then only be matched locally or by email address.
            adminSession = OpenDatabase(string.Format("{0}!!{1}", _configuration.NotesServerAddress, _configuration.NotesUserDatabase),
                ImportScope.Contacts);

            if (adminSession != null)
            {
                adminPeopleView = adminSession.GetView(_configuration.NotesPeopleView);
                adminGroupView = adminSession.GetView(_configuration.NotesGroupsView);
            }
            else
            {
                _log.Warn("Unable to access the people and group records - only import group members with names");
            }

            peopleView = session.GetView(_configuration.NotesPeopleView);
            groupView = session.GetView(_configuration.NotesGroupsView);

            _log.Debug("Looking up member DLs");
            foreach (var memberName in memberNames)
            {
                if (string.IsNullOrEmpty(memberName))
                {
                    continue;
                }

                _log.Debug("Looking up member DL: {0}", memberName);
                // An empty string is passed as the second argument. Names that CreateName cannot
                // turn into an object are skipped, with no membership saved.
                notesName = Session.CreateName(memberName, string.Empty);
                if (notesName == null)
                {
                    _log.Warn("Unable to parse email address {0} - No Group Memberships created", memberName);
                    continue;
                }

                _log.Debug("Got abbreviated Member: {0}", notesName.Abbreviated);

                string memberId = null;
                // isGroup is reset for every member. MatchName sets it to true only just before it
                // returns a group id.
                var isGroup = false;

                // Lookup internal id
                if (peopleView != null)
                {
                    memberId = MatchName(session, peopleView, groupView, notesName, false, ref isGroup);
                    if (memberId != null)
                    {
                        SaveGroupMembership(group, memberId, isGroup);
                        continue;
                    }
                }

                if (_configuration.NotesExportAllGroupMembers && adminPeopleView != null)
                {
                    memberId = MatchName(session, adminPeopleView, adminGroupView, notesName, true, ref isGroup);
                    if (memberId != null)
                    {
                        SaveGroupMembership(group, memberId, isGroup);
                        continue;
                    }
                }

                // isGroup is still false here, because MatchName sets it only when it returns an
                // id. The fallback therefore always records a plain contact member.
                if (notesName.Addr821 != null && StringUtil.IsValidEmail(notesName.Addr821))
                {
                    memberId = ExportEmailContact(notesName.Addr821, notesName.Abbreviated);
                    if (memberId != null)
                    {
                        // ExportEmailContact returns the id even when the contact already existed,
                        // so a member found through an earlier group still gets a membership here.
                        SaveGroupMembership(group, memberId, isGroup);
                    }
                }
            }
        }
        catch (ImportThreadException)
        {
            // Thread-level aborts pass through. Any other error ends the loop for this group, but
            // memberships already saved for earlier members are kept.
            throw;
        }
        catch (Exception e)
        {
            _log.Warn(e, "Failed to process Group Membership for {0} - {1}", group.Name, e.Message);
        }
        finally
        {
            // Releases the COM views and the directory handle opened above, whether the loop
            // finished, failed or returned.
            if (groupView != null)
            {
                Marshal.ReleaseComObject(groupView);
            }

            if (peopleView != null)
            {
                Marshal.ReleaseComObject(peopleView);
            }

            if (adminGroupView != null)
            {
                Marshal.ReleaseComObject(adminGroupView);
            }

            if (adminPeopleView != null)
            {
                Marshal.ReleaseComObject(adminPeopleView);
            }

            if (adminSession != null)
            {
                Marshal.ReleaseComObject(adminSession);
            }
        }
    }

    /// <summary>
    /// Writes one membership record per call with no duplicate check. Calling it twice for the same
    /// member saves twice.
    /// </summary>
    private void SaveGroupMembership(InternalGroup group, string id, bool isGroup)
    {
        var member = new InternalGroupMember(_configuration, _userId);
        member.UserId = _userId;
        member.GroupId = group.Id;
        member.GroupName = group.Name;
        member.IsGroup = isGroup;
        member.MemberId = id;
        member.Save();
    }

    /// <summary>
    /// Looks the abbreviated name up with an exact-match key, first in the people view and only if
    /// nothing is found there in the group view. It returns a person's link when the person is
    /// already, or has just become, present in _contactHashes. It returns a group's path, with
    /// isGroup set, on the same terms for _groupHashes. In every other case, including exceptions,
    /// it returns null so the caller moves on to the next source.
    /// </summary>
    private string MatchName(NotesDatabase session, NotesView peopleView, NotesView pgView, NotesName notesDocName, bool addContact, ref bool isGroup)
    {
        NotesDocument doc = null;
        // Person
        try
        {
            doc = peopleView.GetDocumentByKey(notesDocName.Abbreviated, true);
            if (doc != null)
            {
                _log.Debug("found match - exporting person");
                // This is the same FormatDocumentLink form that ExportContact uses as its id, so
                // the Contains check finds contacts exported through the people view.
                var externalIdentity = ExportHelper.FormatDocumentLink(doc, _userId);
                if (_contactHashes.Contains(externalIdentity))
                {
                    _log.Debug("already processed");
                    return externalIdentity;
                }

                if (addContact)
                {
                    _log.Debug("got identity for external contact");
                    // ExportContact is given the people view's name as its category and
                    // ToContactConversion as its converter, as in a normal view pass.
                    ExportContact(session, doc, _configuration.NotesPeopleView, ToContactConversion);
                    if (_contactHashes.Contains(externalIdentity))
                    {
                        _log.Debug("contact created - already processed");
                        return externalIdentity;
                    }
                }

                // was processed - but not person - may be standalone contact
            }
            else
            {
                // The group view is consulted only when the people view has no document for the
                // key. A person found there but not yet handled therefore ends with null, not with
                // a group lookup.
                doc = pgView.GetDocumentByKey(notesDocName.Abbreviated, true);
                if (doc != null)
                {
                    _log.Debug("found match - exporting public group");
                    var externalIdentity = ExportHelper.FormatDocumentPath(doc, _userId);
                    if (_groupHashes.Contains(externalIdentity))
                    {
                        _log.Debug("already processed");
                        isGroup = true;
                        return externalIdentity;
                    }

                    _log.Debug("processing public group using external contact");
                    // Unlike the person branch, groups are exported here whatever addContact is.
                    // ExportGroup can call UpdateGroups again for this group's own members.
                    ExportGroup(session, doc, _configuration.NotesGroupsView, null);
                    if (_groupHashes.Contains(externalIdentity))
                    {
                        _log.Debug("already processed");
                        isGroup = true;
                        return externalIdentity;
                    }
                }
            }
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (Exception e)
        {
            _log.Warn("Exception looking up Name {0} in internal address book - {1}", notesDocName.Abbreviated, e.Message);
        }

        // Not found
        _log.Debug("no match - returning handling upstream");
        return null;
    }

    /// <summary>
    /// Returns true only when a new group was created and saved. If ContinueMigration declines, it
    /// returns false at once with no result record. A group that already exists gets code 201 and
    /// "Already Processed", but that result is not saved because uploaded stays false.
    /// </summary>
    public bool ExportGroup(NotesDatabase database, NotesDocument tempGroup, string category, FieldValueGetter getter)
    {
        var id = ExportHelper.FormatDocumentPath(tempGroup, _userId);
        _log.Debug("Trace: {0}", id);

        if (!ItemExporterBase.ContinueMigration(_configuration, id, _groupHashes, MessageType.Group, Statistics, _userId))
        {
            return false;
        }

        var resultExport = ItemExporterBase.GetItemResultExport(_configuration, id, _userId, MessageType.Group);

        bool uploaded;

        try
        {
            if (!GroupExists(id, _userId))
            {
                List<string> memberNames = null;
                // have to create the group
                var result = ExportHelper.CreateInternalGroup(_configuration, Session, tempGroup, id, _userId,
                    ref memberNames);
                // A group is saved only if both the group and its member list came back. When
                // memberNames is null, nothing is saved and no success is counted.
                if (result != null && memberNames != null)
                {
                    resultExport.Details = string.Format("Group-Name: {0}", result.Name);
                    result.Save();
                    // SavedEmailCount is raised for every saved item, contacts and groups
                    // included.
                    SavedEmailCount++;

                    // Memberships are written after result.Save, so each one refers to a group
                    // that is already stored under result.Id.
                    UpdateGroups(database, result, memberNames);
                    uploaded = true;
                }
                else
                {
                    uploaded = false;
                }
            }
            else
            {
                resultExport.Code = 201;
                resultExport.Reason = "Already Processed";
                uploaded = false;
            }

            if (uploaded)
            {
                resultExport.Save(true, true);
                Statistics.GroupExportSuccess++;
            }

            return uploaded;
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (System.Exception e)
        {
            // A failure is counted and written as an item error, and false is returned so the
            // caller's loop goes on with the next document.
            Statistics.GroupExportFailure++;
            ItemExporterBase.SaveItemError(resultExport, id, MessageType.Group, e, null);
            return false;
        }
    }

    /// <summary>
    /// Forwards to CreateContactFromDocument. When ExportContact calls it, the second argument is
    /// the contact id built from the document link.
    /// </summary>
    private InternalContact ToContactConversion(NotesDocument tempUser, string category)
    {
        return ExportHelper.CreateContactFromDocument(_configuration, Session, tempUser, category, _userId);
    }

    /// <summary>
    /// Follows the same flow as ExportGroup. The ContinueMigration check comes first, then
    /// existence (201, not saved), then creation. The contact is created with the given converter,
    /// or directly from the document when the converter is null. It returns true only for a newly
    /// saved contact.
    /// </summary>
    public bool ExportContact(NotesDatabase session, NotesDocument tempUser, string category, FieldValueGetter conversion)
    {
        var id = ExportHelper.FormatDocumentLink(tempUser, _userId);
        _log.Debug("Trace: {0}", id);

        if (!ItemExporterBase.ContinueMigration(_configuration, id, _contactHashes, MessageType.Contact, Statistics, _userId))
        {
            return false;
        }

        var resultExport = ItemExporterBase.GetItemResultExport(_configuration, id, _userId, MessageType.Contact);

        var uploaded = false;
        try
        {
            if (!ContactExists(id, _userId))
            {
                var result = conversion != null ? (InternalContact) conversion(tempUser, id) : ExportHelper.CreateContactFromDocument(_configuration, Session, tempUser, id, _userId);
                if (result != null)
                {
                    resultExport.Details = string.Format("Contact: {0}", result.DisplayName);
                    result.Save();
                    SavedEmailCount++;
                    uploaded = true;
                }
            }
            else
            {
                resultExport.Code = 201;
                resultExport.Reason = "Already Processed";
            }

            if (uploaded)
            {
                resultExport.Save(true, true);
                Statistics.ContactExportSuccess++;
            }

            return uploaded;
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (System.Exception e)
        {
            Statistics.ContactExportFailure++;
            ItemExporterBase.SaveItemError(resultExport, id, MessageType.Contact, e, null);
            return false;
        }
    }

    public string ExportEmailContact(string emailAddress, string displayName)
    {
        var externalIdentity = $"Address_{emailAddress}_{_userId}";
        _log.Debug("Trace: {0}", externalIdentity);

        var resultExport = ItemExporterBase.GetItemResultExport(_configuration, externalIdentity, _userId, MessageType.Contact);
        var uploaded = false;
        try
        {
            if (!ContactExists(externalIdentity, _userId))
            {
                var result = ExportHelper.CreateContactFromEntry(_configuration, Session, externalIdentity, emailAddress, displayName, _userId);
                if (result != null)
                {
                    resultExport.Details = string.Format("Contact: {0}", displayName);
                    result.Save();
                    SavedEmailCount++;
                    uploaded = true;
                }
            }
            else
            {
                resultExport.Code = 201;
                resultExport.Reason = "Already Processed";
            }

            if (uploaded)
            {
                resultExport.Save(true, true);
                Statistics.ContactExportSuccess++;
            }

            return externalIdentity;
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (System.Exception e)
        {
            Statistics.ContactExportFailure++;
            ItemExporterBase.SaveItemError(resultExport, externalIdentity, MessageType.Contact, e, null);
            return null;
        }
    }

    /// <summary>
    /// Checks existence through a throwaway object that has only its Id set, scoped to the given
    /// user. GroupExists below works the same way for groups.
    /// </summary>
    private bool ContactExists(string id, string userId)
    {
        var contact = new InternalContact(_configuration, userId);
        contact.Id = id;
        return contact.Exists();
    }

    private bool GroupExists(string id, string userId)
    {
        var group = new InternalGroup(_configuration, userId);
        group.Id = id;
        return group.Exists();
    }
    #endregion
}
