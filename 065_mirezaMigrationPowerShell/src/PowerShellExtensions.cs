namespace mireza.Migration.PowerShell
{
    public static class PowerShellExtensions
    {
        /// <summary>True when any entry (of a script's error list) has text.</summary>
        public static bool ContainsNonNullOrWhiteSpace(this IEnumerable<string> values)
        {
            return values != null && values.Any(v => !string.IsNullOrWhiteSpace(v));
        }
    }
}
