namespace mireza.Common
{
    /// <summary>
    /// Levels are ordered from least to most verbose, so numeric comparison works.
    /// </summary>
    public enum DebugLevel
    {
        Off,
        Error,
        Warning,
        Information,
        Debug,
        Trace,

        /// <summary>
        /// The names other callers give Trace.
        /// </summary>
        Verbose = Trace,
        Full = Trace
    }
}
