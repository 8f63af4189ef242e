/*
 * Describes one calendar folder (its name, colors, time zone id, originating id and the ids of
 * users it is shared with) and defines access-right flag constants. The constructor hands
 * configuration and user to InternalBase, which creates the storage accessor when userId is
 * non-null.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Calendar
    /// </summary>
    [SuppressMessage("TypeDesign", "CA1063:Implement IDisposable Correctly", Justification = "Needs to be implemented")]
    public class InternalCalendar : InternalBase
    {
        public static string MAIN_CALENDAR = "%%MAIN_APPOINTMENT_FOLDER%%";
        /// <summary>
        /// -1 has every bit set in two's complement, so compare it for equality; ANDing it with a
        /// flag would report every right as present. The other values are distinct powers of two
        /// from 1 to 512 and combine by OR, e.g. RIGHTS_READ | RIGHTS_EDIT = 129.
        /// </summary>
        public static int RIGHTS_NONE = -1;
        public static int RIGHTS_READ = 1;
        public static int RIGHTS_FREE_BUSY = 2;
        public static int RIGHTS_FREE_BUSY_DETAIL = 4;
        public static int RIGHTS_DELETE = 8;
        public static int RIGHTS_DELETE_OWN = 16;
        public static int RIGHTS_ADD = 32;
        public static int RIGHTS_ADD_FOLDER = 64;
        public static int RIGHTS_EDIT = 128;
        public static int RIGHTS_EDIT_OWN = 256;
        public static int RIGHTS_ALL = 512;

        /// <summary>
        /// Track shared folders
        /// </summary>
        private List<string> _sharedUsers = new List<string>();

        /// <summary>
        /// These fields start empty rather than null, so a calendar whose name, colors or ids were
        /// never set reads back empty strings.
        /// </summary>
        private string _name = string.Empty;
        private string _foregroundColor = string.Empty;
        private string _backgroundColor = string.Empty;
        private string _tzId = string.Empty;
        private string _sourceId = string.Empty; // originating id

        public InternalCalendar(Configuration configuration, string userId) : base(configuration, userId)
        { }

        /// <summary>
        ///Technically Shared Users are a user id that exists in the user's storage system
        /// </summary>
        public List<string> SharedUsers
        {
            get => _sharedUsers;
            set => _sharedUsers = value;
        }

        /// <summary>
        /// Calendar name
        /// </summary>
        public string Name { get => _name; set => _name = value; }

        /// <summary>
        /// Background color
        /// </summary>
        public string BackgroundColor { get => _backgroundColor; set => _backgroundColor = value; }

        /// <summary>
        /// Foreground
        /// </summary>
        public string ForegroundColor { get => _foregroundColor; set => _foregroundColor = value; }

        /// <summary>
        /// Timezone id
        /// </summary>
        public string TzId { get => _tzId; set => _tzId = value; }

        /// <summary>
        /// Originating calendar id
        /// </summary>
        public string SourceId { get => _sourceId; set => _sourceId = value; }
    }
}
