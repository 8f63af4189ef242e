namespace PoweredBy.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Header names under which LoggingMutator carries the calling user's context on a bus message
    /// (written on the way out, read back on the receiving side).
    /// </summary>
    internal static class Constants
    {
        public const string UserIdHeader = "PoweredBy.UserId";
        public const string CustomerIdHeader = "PoweredBy.CustomerId";
        public const string ConfigurationIdHeader = "PoweredBy.ConfigurationId";
        public const string AppName = "PoweredBy.AppName";
    }
}
