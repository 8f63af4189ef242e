using System.ComponentModel;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Short codes for stub archive types. The descriptions give the full names.
    /// </summary>
    public enum StubArchiveType
    {
        [Description("Enterprise Vault")] EV,

        [Description("Enterprise Archive Solution")]
        EAS,

        [Description("EMC SourceOne")] S1,

        // Set by the console's archive settings (021 PstArchiveOptions, MigrationSettings2) as their defaults.
        None,

        ZL
    }
}
