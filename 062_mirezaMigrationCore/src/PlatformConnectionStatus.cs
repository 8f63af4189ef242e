namespace mireza.Migration.Core
{
    /// <summary>
    /// The result of the last connection test of a platform connection.
    /// </summary>
    public enum PlatformConnectionStatus
    {
        Untested,
        NotTested,
        Passed,
        Success,
        Warning,
        Error
    }
}
