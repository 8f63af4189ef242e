/*
 * Holds one delegate's access settings as a plain data record. It keeps a permission level for
 * each of six folder kinds (calendar, contacts, inbox, journal, notes and tasks) and two flags,
 * one for copies of meeting messages and one for private items. Every folder level starts at
 * NotDefined and each flag starts at false until a caller assigns it. No property checks its value
 * or depends on another property. The record's id comes from whichever constructor is used: either
 * a freshly generated GUID string or the supplied user id.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    public class InternalDelegateUser : InternalValueBase, IBasicInternalItem
    {
        /// <summary>
        /// Each member is given an explicit number, so reordering the members would not change any
        /// level's integer value. NotDefined is the starting value of every folder-level field
        /// below and is distinct from None.
        /// </summary>
        public enum DelegateFolderPermissionLevel
        {
            Editor = 0,
            Reviewer = 1,
            Author = 2,
            Custom = 3,
            None = 4,
            NotDefined = 5
        }

        /// <summary>
        /// Generates a new random GUID string as the id, so instances built this way get distinct
        /// ids. The base receives null as its second argument.
        /// </summary>
        public InternalDelegateUser(Configuration configuration)
            : base(configuration, null)
        {
            this._id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The given userId becomes this record's own id rather than the base's second argument,
        /// which stays null. A null userId leaves the id null.
        /// </summary>
        public InternalDelegateUser(Configuration configuration, string userId)
            : base(configuration, null)
        {
            this._id = userId;
        }

        /// <summary>
        /// Reads always return an empty string and assignments are discarded, so nothing written
        /// here can be read back.
        /// </summary>
        [NotPersistable]
        public string ExtraInfo
        {
            get
            {
                return string.Empty;
            }
            set { /* NOOP */ }
        }

        /// <summary>
        /// Starting at NotDefined lets callers tell a level that was never set apart from one
        /// explicitly set to None.
        /// </summary>
        private DelegateFolderPermissionLevel _calendarFolderPermissionLevel =  DelegateFolderPermissionLevel.NotDefined;

        public DelegateFolderPermissionLevel CalendarFolderPermissionLevel
        {
            get
            {
                return this._calendarFolderPermissionLevel;
            }
            set
            {
                this._calendarFolderPermissionLevel = value;
            }
        }

        private DelegateFolderPermissionLevel _contactsFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;

        public DelegateFolderPermissionLevel ContactsFolderPermissionLevel
        {
            get
            {
                return this._contactsFolderPermissionLevel;
            }
            set
            {
                this._contactsFolderPermissionLevel = value;
            }
        }

        /// <summary>
        /// This field starts at NotDefined like the other folder levels.
        /// </summary>
        private DelegateFolderPermissionLevel _inboxFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;

        public DelegateFolderPermissionLevel InboxFolderPermissionLevel
        {
            get
            {
                return this._inboxFolderPermissionLevel;
            }
            set
            {
                this._inboxFolderPermissionLevel = value;
            }
        }

        private DelegateFolderPermissionLevel _journalFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;

        public DelegateFolderPermissionLevel JournalFolderPermissionLevel
        {
            get
            {
                return this._journalFolderPermissionLevel;
            }
            set
            {
                this._journalFolderPermissionLevel = value;
            }
        }

        private DelegateFolderPermissionLevel _notesFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;

        public DelegateFolderPermissionLevel NotesFolderPermissionLevel
        {
            get
            {
                return this._notesFolderPermissionLevel;
            }
            set
            {
                this._notesFolderPermissionLevel = value;
            }
        }

        /// <summary>
        /// Independent of every folder level, so this can be true while all six levels remain
        /// NotDefined.
        /// </summary>
        private bool _receiveCopiesOfMeetingMessages;

        public bool ReceiveCopiesOfMeetingMessages
        {
            get
            {
                return this._receiveCopiesOfMeetingMessages;
            }
            set
            {
                this._receiveCopiesOfMeetingMessages = value;
            }
        }

        private DelegateFolderPermissionLevel _tasksFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;

        public DelegateFolderPermissionLevel TasksFolderPermissionLevel
        {
            get
            {
                return this._tasksFolderPermissionLevel;
            }
            set
            {
                this._tasksFolderPermissionLevel = value;
            }
        }

        private bool _viewPrivateItems;

        public bool ViewPrivateItems
        {
            get
            {
                return this._viewPrivateItems;
            }
            set
            {
                this._viewPrivateItems = value;
            }
        }
    }
}
