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
        VersionDoesNotMatch,

        /// <summary>
        /// States the administration console shows for a worker (022 SlaveStatusMapper sets them
        /// from the worker's reported state; MainForm marks a worker that is gone NotResponding).
        /// </summary>
        Idle,
        MigratingData,
        NotResponding,
        Updating
    }
}
