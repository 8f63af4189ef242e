namespace mireza.Common.UI
{
    /// <summary>
    /// Small values the UI forms share.
    /// </summary>
    public static class MigUtils
    {
        /// <summary>
        /// The line break a multi-line text box uses on this system.
        /// </summary>
        public static readonly string NL = Environment.NewLine;
    }
}
