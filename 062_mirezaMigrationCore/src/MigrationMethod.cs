/*
 * Lists two migration methods with fixed values 0 and 1 and display text.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum MigrationMethod
    {
        [Description("Staged Migration (Using Database)")]
        Staged = 0,

        [Description("Immediate")] PassThrough = 1
    }
}
