/*
 * Lists what to do with addresses that have no match, with values 0 and 1 and display text.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum NonMatchedAddressReplacementBehaviour
    {
        [Description("Replace Domains")] ReplaceDomain = 0,
        [Description("Retain Original Address")] LeaveOriginal = 1
    }
}
