namespace mireza.Common.Enums
{
    /// <summary>
    /// Fixed texts used as keys; {0} is the domain.
    /// </summary>
    public static class EnumText
    {
        /// <summary>
        /// Key of a domain's pool of single-session PowerShell executors.
        /// </summary>
        public const string POWERSHELL_SINGLE_KEYFORMAT = "PowerShell.Single.{0}";

        /// <summary>
        /// Key of a domain's pool of PowerShell executors that run side by side.
        /// </summary>
        public const string POWERSHELL_MULTI_KEYFORMAT = "PowerShell.Multi.{0}";
    }
}
