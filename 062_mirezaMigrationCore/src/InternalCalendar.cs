/*
 * Calendar metadata record that stores a name, colours, a time zone id, source identifiers and the
 * users the calendar is shared with, persisted through the base class. It also defines a fixed
 * token string for the main calendar and a set of access-rights flag values.
 */
using System.Collections.Generic;
using mireza.Common;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;

namespace mireza.Migration.Core
{
    public class InternalCalendar : InternalBase
    {
        [NotNull]
        public static readonly string MAIN_CALENDAR = "%%MAIN_CALENDAR%%";

        /// <summary>
        /// Rights are single-bit flags that can be combined with OR; for example, RIGHTS_READ |
        /// RIGHTS_EDIT gives 0x81. RIGHTS_NONE is -1, which has every bit set, so masking it with
        /// &amp; matches every flag rather than none (-1 &amp; 0x1 is 1).
        /// </summary>
        public static readonly int RIGHTS_NONE = -1;
        public static readonly int RIGHTS_READ = 0x00000001;
        public static readonly int RIGHTS_FREE_BUSY = 0x00000002;
        public static readonly int RIGHTS_FREE_BUSY_DETAIL = 0x00000004;
        public static readonly int RIGHTS_DELETE = 0x00000008;
        public static readonly int RIGHTS_DELETE_OWN = 0x00000010;
        public static readonly int RIGHTS_ADD = 0x00000020;
        public static readonly int RIGHTS_ADD_FOLDER = 0x00000040;
        public static readonly int RIGHTS_EDIT = 0x00000080;
        public static readonly int RIGHTS_EDIT_OWN = 0x00000100;
        public static readonly int RIGHTS_ALL = 0x00000200;

        [NotNull]
        public List<string> SharedUsers { get; set; } = new List<string>();

        [NotNull]
        public string Name { get; set; } = string.Empty;

        [NotNull]
        public string BackgroundColor { get; set; } = string.Empty;

        [NotNull]
        public string ForegroundColor { get; set; } = string.Empty;

        [NotNull]
        public string TzId { get; set; } = string.Empty;

        [NotNull]
        public string SourceId { get; set; } = string.Empty;

        [NotNull]
        public string CalendarSourceId { get; set; } = string.Empty;

        /// <summary>
        /// Passing a non-null userId sets UserId and builds the storage accessor through the base
        /// constructor.
        /// </summary>
        public InternalCalendar([NotNull] Configuration configuration, [CanBeNull] string userId) : base(configuration, userId)
        {
        }
    }
}
