namespace PoweredBy.Localization.Official
{
    /// <summary>
    /// Hidden-string resource accessor that callers use and this tree lacks. The strings and their
    /// resource are not part of this tree, so nothing here decodes: every member gives an empty
    /// string, never plain text.
    /// </summary>
    internal static class strings
    {
        internal static string bmsv => string.Empty;

        internal static string cbpi => string.Empty;

        internal static string cmfk => string.Empty;

        internal static string cmgk => string.Empty;

        internal static string etrh => string.Empty;

        internal static string maef => string.Empty;

        internal static string maeh => string.Empty;

        internal static string mard => string.Empty;

        internal static string mare => string.Empty;

        internal static string marg => string.Empty;

        internal static string mari => string.Empty;

        internal static string mbdi => string.Empty;

        internal static string rtgc => string.Empty;

        internal static string rtgd => string.Empty;

        internal static string rtge => string.Empty;

        internal static string rtgf => string.Empty;

        internal static string rtgi => string.Empty;

        internal static string slsh => string.Empty;

        internal static string tnaf => string.Empty;
    }
}
