/*
 * Where recoverable items go: the Recoverable Items area (0) or the mailbox (1).
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum RecoverableItemsDestination
    {
        [Description("Recoverable Items")]
        RecoverableItems = 0,
        [Description("Mailbox")]
        Mailbox = 1,
    }
}
