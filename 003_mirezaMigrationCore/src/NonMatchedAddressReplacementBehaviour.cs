/*
 * How addresses with no match are rewritten: replace the domain, or keep the address as it is.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum NonMatchedAddressReplacementBehaviour
    {
        [Description("Replace Domains")]
        ReplaceDomain,
        [Description("Retain Original Address")]
        LeaveOriginal,
    }
}
