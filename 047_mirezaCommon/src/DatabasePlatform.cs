/*
 * Lists three database platforms, each with a display name held in a Description attribute.
 */
using System.ComponentModel;

namespace mireza.Common
{
    public enum DatabasePlatform
    {
        [Description("Microsoft SQL Server")]
        SqlServer,
        [Description("Redis")]
        Redis,
        [Description("SQLite")]
        SQLite
    }
}
