namespace PoweredBy.Common
{
    /// <summary>
    /// Fixed names the platform services share.
    /// </summary>
    public static class ConstantsEnum
    {
        /// <summary>
        /// The Windows event log source the services write to: the migration service's name.
        /// </summary>
        public const string EventLog = "Zenrovo";
    }
}
