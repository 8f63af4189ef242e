/*
 * Exports one GroupWise calendar folder, and optionally every folder beneath it, as
 * Core.InternalCalendar records that are saved immediately. Export builds each record's Id from
 * GetFullName and attaches sharing entries from GetSharedUsers. GetSharedUsers takes those entries
 * from account-wide appointment rights when the folder's type is MAIL_CABINET, and from the
 * folder's own rights otherwise. Every COM object obtained while iterating is released in a
 * finally block, so failures part-way through still free the objects already fetched.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace mireza.Migration.GroupWise
{
    internal class GroupWiseCalendarExporter
    {
        /// <summary>
        /// One static logger is shared by all instances; every skipped folder, unresolved user or
        /// failed rights lookup is reported through it rather than thrown.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GroupWiseCalendarExporter");
        /// <summary>
        /// The folder being exported; Export reads it and enumerates its AllFolders, but this class
        /// never releases it.
        /// </summary>
        private Interop.GroupwareTypeLibrary.Folder6 _calendar;
        private string _userId;
        /// <summary>
        /// Only decides whether the top record's Name is the fixed MAIN_CALENDAR constant or the
        /// folder's own name; subfolders always use their own names.
        /// </summary>
        CalendarType _calendarType;
        Core.Configuration _configuration;

        /// <summary>
        /// Only stores the arguments; no COM calls are made until Export runs.
        /// </summary>
        public GroupWiseCalendarExporter(Core.Configuration configuration, Interop.GroupwareTypeLibrary.Folder6 caldendar, string userId, CalendarType calendarType)
        {
            _configuration = configuration;
            _calendar = caldendar;
            _userId = userId;
            _calendarType = calendarType;
        }
        /// <summary>
        /// Builds "userId/parent/.../name" from the folder and only those ancestors whose type is
        /// MAIL_CABINET or the folder's own type. For user "jdoe", folder "Work" and one cabinet ancestor "Cabinet", the
        /// result is "jdoe/Cabinet/Work".
        /// </summary>
        private string GetFullName(Interop.GroupwareTypeLibrary.Folder6 folder)
        {
            // Strings are appended in a loop; paths are short, so repeated concatenation is
            // acceptable here.
            string fullName = "";
            List<string> folderNames = new List<string>();
            folderNames.Add(folder.Name);
            GroupWiseFolderUtil.CollectParentFolderNames(folder, delegate (Interop.GroupwareTypeLibrary.Folder6 parentFolder)
            {
                if (parentFolder.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.MAIL_CABINET || parentFolder.ObjType == folder.ObjType)
                {
                    folderNames.Add(parentFolder.Name);
                }
            });
            string delim = "/";

            fullName += _userId + delim;
            // folderNames[0] is the folder itself, so walking from the end places ancestors first
            // and the folder name last.
            for (var index = folderNames.Count - 1; index >= 0; index--)
            {
                // Clearing the delimiter before the final element leaves no trailing slash.
                if (index == 0)
                {
                    delim = "";
                }
                fullName += folderNames[index] + delim;
            }
            return fullName;
        }
        /// <summary>
        /// The top calendar is saved before any subfolder is touched, so an exception thrown while
        /// enumerating subfolders does not undo that save.
        /// </summary>
        public void Export(bool allCalendars, Interop.GroupwareTypeLibrary.Account8 account)
        {
            Core.InternalCalendar internalCalendar = new Core.InternalCalendar(_configuration, _userId);
            internalCalendar.Id = GetFullName(_calendar);
            _logger.Debug("Processing calendar (not appointments) " + internalCalendar.Id);
            internalCalendar.UserId = _userId;

            if (_calendarType == CalendarType.MainCalendar)
            {
                // Main calendars get the shared constant name instead of the GroupWise folder
                // name, so they map to one fixed calendar name for every user.
                internalCalendar.Name = Core.InternalCalendar.MAIN_CALENDAR;
            }
            else
            {
                internalCalendar.Name = _calendar.Name;
            }

            // Returns an empty list when ACL migration is off or the lookup fails, so the loop
            // below may add nothing.
            List<string> sharedUsers = GetSharedUsers(_calendar, account);

            foreach (var sharedUser in sharedUsers)
            {
                internalCalendar.SharedUsers.Add(sharedUser);
            }

            internalCalendar.Save();

            // if the migration should process non main calendars (which are called folders in GW land), do that work now
            if (allCalendars)
            {
                // can't use linq on object return by .AllFolders :( 
                Interop.GroupwareTypeLibrary.Folders calenders = null;
                try
                {
                    // COM collections here are indexed from 1, so the loop runs from 1 up to Count
                    // inclusive.
                    calenders = _calendar.AllFolders;
                    for (int i = 1; i < calenders.Count + 1; i++)
                    {
                        Interop.GroupwareTypeLibrary.Folder6 calendar = (Interop.GroupwareTypeLibrary.Folder6)calenders.Item(i);
                        try
                        {
                            // Incoming shared folders belong to another user; they are skipped
                            // unless MigrateSharedCalendars is set, while outgoing or unshared
                            // folders are always exported.
                            if (calendar.Shared == Interop.GroupwareTypeLibrary.SharedFolderConstants.SHARED_INCOMING && !_configuration.MigrateSharedCalendars)
                            {
                                _logger.Debug("Calendar " + calendar.Name + " is incoming shared folder and will not be migrated");
                            }
                            else
                            {
                                Core.InternalCalendar subCalendar = new Core.InternalCalendar(_configuration, _userId);
                                // Each subfolder's Id is built from that subfolder, so ancestors
                                // matching its type appear in the path, for example
                                // "jdoe/Cabinet/Work/Team".
                                subCalendar.Id = GetFullName(calendar);
                                _logger.Debug("Processing calendar (not appointments) " + subCalendar.Id);
                                subCalendar.UserId = _userId;

                                subCalendar.Name = calendar.Name;

                                // Reuses the sharedUsers variable; the list from the top calendar
                                // was already copied into internalCalendar above.
                                sharedUsers = GetSharedUsers(calendar, account);
                                foreach (var sharedUser in sharedUsers)
                                {
                                    subCalendar.SharedUsers.Add(sharedUser);
                                }
                                subCalendar.Save();
                            }
                        }
                        finally
                        {
                            // Released per item inside the loop, so a folder that throws during
                            // Save still has its COM reference freed before the exception leaves
                            // Export.
                            ComObjectReleaseUtil.Release(ref calendar);
                        }
                    }
                }
                finally
                {
                    // The collection is released only after all items, and is skipped safely when
                    // AllFolders itself threw and it is still null.
                    ComObjectReleaseUtil.Release(ref calenders);
                }
            }
        }
        /// <summary>
        /// Gets the shared users.
        /// </summary>
        /// <param name="calendar">The calendar.</param>
        /// <param name="account">The account.</param>
        /// <returns>List&lt;string&gt;.</returns>
        private List<string> GetSharedUsers(Interop.GroupwareTypeLibrary.Folder6 calendar, Interop.GroupwareTypeLibrary.Account8 account)
        {
            // Any exception from either rights helper is caught below, so callers never see a
            // failure, only an empty list.
            try
            {
                List<string> sharedUsers = new List<string>();
                // With ACL migration disabled, no COM rights objects are read at all.
                if (!_configuration.MigrateCalendarACLs)
                {
                    return sharedUsers;
                }
                // A MAIL_CABINET-typed folder takes its sharing from the account's appointment
                // rights; any other folder uses its own FolderRights.
                if (calendar.ObjType == Interop.GroupwareTypeLibrary.FolderTypeConstants.MAIL_CABINET)
                {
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
                _logger.Warn("Unable to obtain shared users. " + ex.Message);
                // A fresh empty list is returned, so any entries gathered before the exception are
                // discarded.
                return new List<string>();
            }
        }
        private void GetPrimaryCalendarRights(Interop.GroupwareTypeLibrary.Account8 account, ref List<string> sharedUsers)
        {
            Interop.GroupwareTypeLibrary.AccountRightsCollection rightCollection = null;
            try
            {
                rightCollection = account.AccountRights;
                _logger.Debug("Got AccountRightsCollection");
                // A null collection only logs a warning and yields no entries; the finally block
                // still runs.
                if (rightCollection == null)
                {
                    _logger.Warn("AccountRightsCollection is null");
                }
                else
                {
                    _logger.Debug(String.Format("Iterating AccountRightsCollection with count of: {0}", rightCollection.Count));
                    for (int index = 1; index < rightCollection.Count + 1; index++)
                    {
                        Interop.GroupwareTypeLibrary.AccountRights accoutRight = null;
                        try
                        {
                            accoutRight = rightCollection.Item(index);
                            // Entries granting neither read nor write on appointments are ignored;
                            // write access implies read here.
                            if (accoutRight != null && (accoutRight.WriteAppointments || accoutRight.ReadAppointments))
                            {
                                // Read-only grants give just RIGHTS_READ; write access adds ADD,
                                // DELETE and EDIT together, because account rights carry no finer
                                // split.
                                int rights = Core.InternalCalendar.RIGHTS_READ;
                                if (accoutRight.WriteAppointments)
                                {
                                    rights |= Core.InternalCalendar.RIGHTS_ADD;
                                    rights |= Core.InternalCalendar.RIGHTS_DELETE;
                                    rights |= Core.InternalCalendar.RIGHTS_EDIT;
                                }
                                string delegateEmailAddress = null;
                                // The GroupWise address is mapped through GetDelegate; only a
                                // successful mapping produces an entry, and unresolved users are
                                // warned about and dropped.
                                if (GroupWiseUserResolver.GetDelegate(_configuration, accoutRight.Address.EmailAddress, ref delegateEmailAddress))
                                {
                                    Core.SharedUser sharedUser = new Core.SharedUser { EmailAddress = delegateEmailAddress, SecurityMask = rights };
                                    _logger.Debug(String.Format("Final main calendar shared user entry is {0}", sharedUser));
                                    // The entry is stored in its string form, as
                                    // SharedUser.ToString() produces it.
                                    sharedUsers.Add(sharedUser.ToString());
                                }
                                else
                                {
                                    _logger.Warn("Unable to resolve shared calendar user: " + accoutRight.Address.EmailAddress);
                                }
                            }
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref accoutRight);
                        }
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref rightCollection);
            }
        }
        private void GetSecondaryCalendarRights(Interop.GroupwareTypeLibrary.Folder6 calendar, ref List<string> sharedUsers)
        {
            Interop.GroupwareTypeLibrary.FolderRightsCollection folderCollection = null;
            try
            {
                folderCollection = calendar.FolderRights;
                _logger.Debug(String.Format("Processing {0} shared users for calendar", folderCollection.Count));
                // Same 1-based COM indexing as in Export.
                for (int index = 1; index < folderCollection.Count + 1; index++)
                {
                    Interop.GroupwareTypeLibrary.FolderRights folderRight = null;
                    try
                    {
                        folderRight = folderCollection.Item(index);
                        _logger.Debug(String.Format("Obtained FolderRights item at pos {0}", index));
                        _logger.Debug(String.Format("Bitmask {0}", folderRight.BitMask));
                        // Entries without an address object are skipped with no log message.
                        if (folderRight != null && folderRight.Address != null)
                        {
                            _logger.Debug("Shared user email type is " + folderRight.Address.EmailType);
                            _logger.Debug("Shared user is " + folderRight.Address.EmailAddress);
                            // sometimes we get really malformed email stuff in addresses.
                            // skip imports with these
                            if (!string.IsNullOrEmpty(folderRight.Address.EmailAddress) && Common.StringUtil.IsValidEmail(folderRight.Address.EmailAddress))
                            {
                                // Each flag is added on its own; for example AllowAdd and
                                // AllowModify set with AllowDelete clear gives READ|ADD|EDIT.
                                int rights = Core.InternalCalendar.RIGHTS_READ;
                                if (folderRight.AllowAdd)
                                {
                                    rights |= Core.InternalCalendar.RIGHTS_ADD;
                                }

                                if (folderRight.AllowDelete)
                                {
                                    rights |= Core.InternalCalendar.RIGHTS_DELETE;
                                }

                                if (folderRight.AllowModify)
                                {
                                    rights |= Core.InternalCalendar.RIGHTS_EDIT;
                                }

                                // The address is used as read from the folder rights, then stored
                                // in string form like the primary entries.
                                Core.SharedUser sharedUser = new Core.SharedUser { EmailAddress = folderRight.Address.EmailAddress, SecurityMask = rights };
                                _logger.Debug(String.Format("Final shared user entry is {0}", sharedUser));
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
                        ComObjectReleaseUtil.Release(ref folderRight);
                    }
                }
            }
            finally
            {
                // If FolderRights or Count throws, this still runs and the exception reaches
                // GetSharedUsers, which logs it and returns an empty list.
                ComObjectReleaseUtil.Release(ref folderCollection);
            }
        }
    }
}
