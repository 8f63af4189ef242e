namespace PoweredBy.Common.Models
{
    public enum SlaveStatus
    {
        Ok                    = 0,

        Warn                  = 1,

        Offline               = 2,

        /// <summary>
        /// Takes the next value after Offline, which is 3.
        /// </summary>
        VersionDoesNotMatch
    }
}
