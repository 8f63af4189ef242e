/*
 * Lists two destinations; RecoverableItems is the default 0.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum RecoverableItemsDestination
    {
        [Description("Recoverable Items")] RecoverableItems,
        [Description("Mailbox")] Mailbox
    }
}
