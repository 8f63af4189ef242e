/*
 * Stub archive products, each with a Description display name; EV is 0.
 */
using System.ComponentModel;

namespace mireza.Migration.Core
{
    public enum StubArchiveType
    {
        [Description("Enterprise Vault")]
        EV,
        [Description("Enterprise Archive Solution")]
        EAS,
        [Description("EMC SourceOne")]
        S1,
    }
}
