/*
 * Holds one delegate's access settings as a value object keyed by an id. It keeps a permission
 * level for each of six folders (calendar, contacts, inbox, journal, notes and tasks) and two
 * on/off options, one for copies of meeting messages and one for private items. One constructor
 * generates a new GUID id and the other takes a caller-supplied user id; both pass null as the
 * second base argument. Every folder level starts as NotDefined. ExtraInfo is excluded from
 * persistence, always reads as empty and throws on assignment.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Delegate information relating to Google User Account/id
    /// </summary>
    public class InternalDelegateUser : InternalValueBase, IBasicInternalItem
    {
        /// <summary>
        /// Generates a random GUID string as Id, so each instance built this way gets its own id.
        /// </summary>
        public InternalDelegateUser(Configuration configuration) : base(configuration, null)
        {
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Uses the given user id as Id exactly as passed; null or empty values are not checked
        /// here.
        /// </summary>
        public InternalDelegateUser(Configuration configuration, string userId) : base(configuration, null)
        {
            this.Id = userId;
        }

        #region Permission flags

        /// <summary>
        /// Editor is the first member and so the zero value, which means a field of this type with
        /// no initializer would read as Editor. NotDefined is kept apart from None, which is a
        /// level that can be set explicitly.
        /// </summary>
        public enum DelegateFolderPermissionLevel
        {
            Editor,
            Reviewer,
            Author,
            Custom,
            None,
            NotDefined,
        }

        /// <summary>
        /// This property is not needed. Moreover, despite the fact this user type
        /// is used for iteration, there's no need to iterate through this.
        /// </summary>
        [NotPersistable]
        public string ExtraInfo { get { return String.Empty; } set { throw new NotSupportedException("Extra Info is not used and will be depreciated."); } }

        /// <summary>
        /// Each folder level below is initialised to NotDefined rather than left at the zero value,
        /// so a level that was never set reads as NotDefined and not as Editor.
        /// </summary>
        private DelegateFolderPermissionLevel _calendarFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel CalendarFolderPermissionLevel { get => _calendarFolderPermissionLevel; set => _calendarFolderPermissionLevel = value; }

        private DelegateFolderPermissionLevel _contactsFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel ContactsFolderPermissionLevel { get => _contactsFolderPermissionLevel; set => _contactsFolderPermissionLevel = value; }

        private DelegateFolderPermissionLevel _inboxFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel InboxFolderPermissionLevel { get => _inboxFolderPermissionLevel; set => _inboxFolderPermissionLevel = value; }

        private DelegateFolderPermissionLevel _journalFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel JournalFolderPermissionLevel { get => _journalFolderPermissionLevel; set => _journalFolderPermissionLevel = value; }

        private DelegateFolderPermissionLevel _notesFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel NotesFolderPermissionLevel { get => _notesFolderPermissionLevel; set => _notesFolderPermissionLevel = value; }

        private bool _receiveCopiesOfMeetingMessages;
        public bool ReceiveCopiesOfMeetingMessages { get => _receiveCopiesOfMeetingMessages; set => _receiveCopiesOfMeetingMessages = value; }

        private DelegateFolderPermissionLevel _tasksFolderPermissionLevel = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel TasksFolderPermissionLevel { get => _tasksFolderPermissionLevel; set => _tasksFolderPermissionLevel = value; }

        private bool _viewPrivateItems;
        public bool ViewPrivateItems { get => _viewPrivateItems; set => _viewPrivateItems = value; }

        #endregion
    }
}
