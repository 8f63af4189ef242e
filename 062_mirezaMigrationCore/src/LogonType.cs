/*
 * Lists two logon kinds with explicit values 2 and 3 and display text; no member has the value 0.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum LogonType
    {
        [Description("Interactive")] Interactive = 2,
        [Description("Network")] Network = 3
    }
}
