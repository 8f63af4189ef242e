/*
 * How recoverable items are handled: skip them, include them with other items, or migrate only
 * them.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum RecoverableItemsMigration
    {
        [Description("None")]
        None,
        [Description("Include Recoverable Items")]
        IncludeRecoverableItems,
        [Description("Recoverable Items Only")]
        RecoverableItemsOnly,
    }
}
