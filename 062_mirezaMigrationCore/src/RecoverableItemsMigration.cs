/*
 * Lists whether recoverable items are left out, included or taken alone, numbered 0 to 2 with
 * display text; None is the default.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum RecoverableItemsMigration
    {
        [Description("None")] None,
        [Description("Include Recoverable Items")] IncludeRecoverableItems,
        [Description("Recoverable Items Only")] RecoverableItemsOnly
    }
}
