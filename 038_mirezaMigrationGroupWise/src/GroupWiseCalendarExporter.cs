/*
 * Copies GroupWise calendar folder settings, not appointments, into Core.InternalCalendar records
 * and saves them: first the folder given to the constructor, then, if asked, each folder under it.
 * Each record gets an id made from the user id and the folder's ancestor names, a display name,
 * and a list of shared-user strings. Those strings come from account-wide rights when the folder
 * is of the plain folder type, and from the folder's own rights otherwise. COM objects fetched in
 * loops are released in finally blocks. A failure to read sharing rights yields an empty list, so
 * the calendar is still saved.
 */
using Interop.GroupwareTypeLibrary;

using NLog;

using System;
using System.Collections.Generic;

namespace mireza.Migration.GroupWise
{
    /// <summary>
    /// Holds the root folder, user and configuration for one export; Export is the only public
    /// entry point and can be called once the constructor has run.
    /// </summary>
    internal class GroupWiseCalendarExporter
    {
        /// <summary>
        /// Static, so every exporter instance writes to the same named logger.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GroupWiseCalendarExporter");

        /// <summary>
        /// The root calendar folder; Export saves it first, and its AllFolders collection supplies
        /// the sub-calendars.
        /// </summary>
        private Folder6 _calendar;
        private string _userId;
        /// <summary>
        /// Read only in Export, where MainCalendar swaps the folder's own name for
        /// Core.InternalCalendar.MAIN_CALENDAR.
        /// </summary>
        private CalendarType _calendarType;
        private Core.Configuration _configuration;

        #region Public Constructors

        /// <summary>
        /// Stores the arguments as given with no checks; nothing is read from GroupWise until
        /// Export runs.
        /// </summary>
        public GroupWiseCalendarExporter(Core.Configuration configuration, Folder6 caldendar, string userId, CalendarType calendarType)
        {
            _configuration = configuration;
            _calendar = caldendar;
            _userId = userId;
            _calendarType = calendarType;
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Builds a slash-separated id of the form userId/ancestor/.../folder. Names are gathered
        /// starting with the folder itself, followed by the parents the callback accepts. The
        /// backwards loop therefore puts the folder's own name last.
        /// </summary>
        private string GetFullName(Folder6 folder)
        {
            string localName = "";
            // Also, get the folder name
            List<string> folderNames = new List<string>();
            folderNames.Add(folder.Name);
            GroupWiseFolderUtil.CollectParentFolderNames(folder, (parentFolder) =>
            {
                // Only parents of the plain folder type or of the folder's own type become part of
                // the path; other parent kinds are left out of the id.
                if (parentFolder.ObjType == FolderTypeConstants.olFolder || parentFolder.ObjType == folder.ObjType)
                {
                    folderNames.Add(parentFolder.Name);
                }
            });

            // Example: userId "u1" and collected names ["Work", "Calendar"] give "u1/" +
            // "Calendar/" + "Work" = "u1/Calendar/Work".
            string separator = "/";
            localName += _userId + separator;
            for (int folderOrder = folderNames.Count - 1; folderOrder >= 0; folderOrder--)
            {
                // At index 0, the folder's own name, the separator is cleared so the id has no
                // trailing slash.
                if (folderOrder == 0)
                    separator = "";

                localName += folderNames[folderOrder] + separator;
            }
            return localName;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// allCalendars controls whether sub-folders are exported too. The account is only used
        /// when a folder's sharing list comes from account-wide rights.
        /// </summary>
        public void Export(bool allCalendars, Account8 account)
        {
            // Emit the primary calendar

            Core.InternalCalendar internalCalendar = new Core.InternalCalendar(_configuration, _userId);
            // Set the unique id to user id folder name
            internalCalendar.Id = GetFullName(_calendar);

            // The id is built before this log line, so each record can be traced by its path.
            _logger.Debug("Processing calendar (not appointments) {CalendarId}", internalCalendar.Id);
            internalCalendar.UserId = _userId;
            // The main calendar gets the shared constant name, so every user's primary calendar
            // lands under one well-known name whatever its GroupWise folder name.
            if (_calendarType == CalendarType.MainCalendar)
                internalCalendar.Name = Core.InternalCalendar.MAIN_CALENDAR;
            else
                internalCalendar.Name = _calendar.Name;
            foreach (var sharedUser in GetSharedUsers(_calendar, account))
            {
                internalCalendar.SharedUsers.Add(sharedUser);
            }
            // The root calendar is saved before sub-folders are touched, so it is kept even if the
            // sub-folder pass throws.
            internalCalendar.Save();

            if (allCalendars)
            {
                // Process all subordinate calendars as well.
                Folders subFolders = null;
                try
                {
                    subFolders = _calendar.AllFolders;
                    // The collection is read by positions 1 through Count, so the loop runs to
                    // Count inclusive.
                    for (int i = 1; i < subFolders.Count + 1; i++)
                    {
                        Folder6 subFolder = (Folder6)subFolders.Item(i);
                        try
                        {
                            // Incoming shared folders, meaning calendars other users shared to
                            // this one, are skipped unless MigrateSharedCalendars is set. The
                            // continue still runs the finally block below.
                            if (subFolder.Shared == SharedFolderConstants.olSharedIncoming && !_configuration.MigrateSharedCalendars)
                            {
                                _logger.Debug("Calendar {SubCalendarName} is incoming shared folder and will not be migrated", subFolder.Name);
                                continue;
                            }

                            // Each sub-calendar gets its own record, built the same way as the
                            // root except that its name is always the folder name.
                            Core.InternalCalendar internalSubCalendar = new Core.InternalCalendar(_configuration, _userId);
                            // Set the unique id to user id folder name
                            internalSubCalendar.Id = GetFullName(subFolder);

                            _logger.Debug("Processing calendar (not appointments) {CalId}", internalSubCalendar.Id);
                            internalSubCalendar.UserId = _userId;
                            internalSubCalendar.Name = subFolder.Name;
                            foreach (var sharedUser in GetSharedUsers(subFolder, account))
                            {
                                internalSubCalendar.SharedUsers.Add(sharedUser);
                            }
                            internalSubCalendar.Save();
                        }
                        finally
                        {
                            // Runs on success, on the skip above and on an exception, so each
                            // sub-folder object is released before the next Item call.
                            ComObjectReleaseUtil.Release(ref subFolder);
                        }
                    }
                }
                finally
                {
                    // Releases the collection after the loop ends, or if reading AllFolders or the
                    // count throws.
                    ComObjectReleaseUtil.Release(ref subFolders);
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns an empty list when ACL migration is switched off, or when either rights reader
        /// throws; the exception is logged as a warning and not passed on. Otherwise the folder's
        /// object type picks the source of rights.
        /// </summary>
        private List<string> GetSharedUsers(Folder6 calendar, Account8 account)
        {
            try
            {
                var sharedUsers = new List<string>();
                if (!_configuration.MigrateCalendarACLs)
                {
                    return sharedUsers;
                }

                if (calendar.ObjType == FolderTypeConstants.olFolder)
                {
                    // since in groupwise when you do an export of the FOLDER you know it is the primary
                    // calendar, we use a different means for the shared users list
                    GetPrimaryCalendarRights(account, ref sharedUsers);
                }
                else
                {
                    GetSecondaryCalendarRights(calendar, ref sharedUsers);
                }
                return sharedUsers;
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to obtain shared users. {ExMessage}", ex.Message);
                return new List<string>();
            }
        }

        /// <summary>
        /// Appends one entry per account right that allows reading or writing appointments. Entries
        /// with neither right are ignored. The address is mapped through
        /// GroupWiseUserResolver.GetDelegate, and when that fails the entry is logged and dropped.
        /// </summary>
        private void GetPrimaryCalendarRights(Account8 account, ref List<string> sharedUsers)
        {
            AccountRightsCollection rightsCollection = null;
            try
            {
                rightsCollection = account.AccountRights;
                _logger.Debug("Got AccountRightsCollection");
                if (rightsCollection == null)
                {
                    _logger.Warn("AccountRightsCollection is null");
                    return;
                }

                _logger.Debug("Iterating AccountRightsCollection with count of: {AccountRightsCount}", rightsCollection.Count);
                for (int i = 1; i < rightsCollection.Count + 1; i++)
                {
                    AccountRights accountRights = null;
                    try
                    {
                        accountRights = rightsCollection.Item(i);
                        if (accountRights != null)
                        {
                            if (accountRights.WriteAppointments ||
                                accountRights.ReadAppointments)
                            {
                                // Read is always granted. Example: ReadAppointments only gives
                                // RIGHTS_READ, while WriteAppointments gives RIGHTS_READ |
                                // RIGHTS_ADD | RIGHTS_DELETE | RIGHTS_EDIT.
                                var securityMask = Core.InternalCalendar.RIGHTS_READ;

                                if (accountRights.WriteAppointments)
                                {
                                    securityMask |= Core.InternalCalendar.RIGHTS_ADD;
                                    securityMask |= Core.InternalCalendar.RIGHTS_DELETE;
                                    securityMask |= Core.InternalCalendar.RIGHTS_EDIT;
                                }

                                string delegateEmail = null;
                                if (GroupWiseUserResolver.GetDelegate(_configuration, accountRights.Address.EmailAddress, ref delegateEmail))
                                {
                                    Core.SharedUser sharedUser = new Core.SharedUser()
                                    {
                                        EmailAddress = delegateEmail,
                                        SecurityMask = securityMask,
                                    };

                                    _logger.Debug("Final main calendar shared user entry is {Su}", sharedUser);
                                    // The list holds each user's ToString form rather than the
                                    // object, so callers receive plain strings.
                                    sharedUsers.Add(sharedUser.ToString());
                                }
                                else
                                {
                                    _logger.Warn("Unable to resolve shared calendar user: {RightsAddressEmailAddress}", accountRights.Address.EmailAddress);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Released in finally, so one failing entry still frees its COM object
                        // before the exception leaves the loop.
                        ComObjectReleaseUtil.Release(ref accountRights);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref rightsCollection);
            }
        }

        /// <summary>
        /// Reads the rights list attached to this folder itself and appends one entry per grantee
        /// with a usable address. Unlike the account path, addresses are used as stored, with no
        /// resolver lookup.
        /// </summary>
        private void GetSecondaryCalendarRights(Folder6 calendar, ref List<string> sharedUsers)
        {
            // Obtain shared users - we can access their entire folder rights list
            FolderRightsCollection folderRights = null;
            try
            {
                folderRights = calendar.FolderRights;
                _logger.Debug("Processing {FolderRightsCount} shared users for calendar", folderRights.Count);
                for (int i = 1; i < folderRights.Count + 1; i++)
                {
                    FolderRights rights = null;
                    try
                    {
                        rights = folderRights.Item(i);

                        _logger.Debug("Obtained FolderRights item at pos {I}", i);
                        _logger.Debug("Bitmask {RightsBitMask}", rights.BitMask);

                        if (rights != null &&
                            rights.Address != null)
                        {
                            _logger.Debug("Shared user email type is {RightsAddressEmailType}", rights.Address.EmailType);
                            _logger.Debug("Shared user is {RightsAddressEmailAddress}", rights.Address.EmailAddress);

                            // Empty addresses, or ones Common.StringUtil.IsValidEmail rejects, are
                            // logged and skipped instead of being saved as shared users.
                            if (!string.IsNullOrEmpty(rights.Address.EmailAddress) &&
                                Common.StringUtil.IsValidEmail(rights.Address.EmailAddress))
                            {
                                Core.SharedUser sharedUser = new Core.SharedUser()
                                {
                                    EmailAddress = rights.Address.EmailAddress
                                };

                                // Read is always included, and each folder flag adds its own bit.
                                // Example: AllowAdd and AllowModify without AllowDelete give
                                // RIGHTS_READ | RIGHTS_ADD | RIGHTS_EDIT.
                                int securityMask = Core.InternalCalendar.RIGHTS_READ;
                                // Figure out which folder rights apply

                                if (rights.AllowAdd)
                                {
                                    securityMask |= Core.InternalCalendar.RIGHTS_ADD;
                                }
                                if (rights.AllowDelete)
                                {
                                    securityMask |= Core.InternalCalendar.RIGHTS_DELETE;
                                }
                                if (rights.AllowModify)
                                {
                                    securityMask |= Core.InternalCalendar.RIGHTS_EDIT;
                                }

                                sharedUser.SecurityMask = securityMask;

                                _logger.Debug("Final shared user entry is {Su}", sharedUser);
                                sharedUsers.Add(sharedUser.ToString());
                            }
                            else
                            {
                                _logger.Debug("Unable to locate address for entry");
                            }
                        }
                    }
                    finally
                    {
                        // Releases each rights entry whether or not it was added, including after
                        // an exception in that iteration.
                        ComObjectReleaseUtil.Release(ref rights);
                    }
                }
            }
            finally
            {
                // Releases the rights collection last, after every entry taken from it has been
                // released.
                ComObjectReleaseUtil.Release(ref folderRights);
            }
        }

        #endregion Private Methods
    }
}
