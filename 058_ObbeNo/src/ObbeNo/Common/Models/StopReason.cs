/*
 * Reasons a migration stopped, numbered from None at zero, so an unset value means None.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum StopReason
    {
        None,
        UserStopMigration,
        ErrorCapLimitExceeded,
        Complete,
        Hallu,
        InMaintenance,
        InterruptedForRetry,
        MigrationProcess,
        PlatformDoesNotSupportExchangeW,
        RetryConnectionTimeout,
        StopReasonManuallyStopped,
        /// <summary>
        /// StopReasonNone is a separate value, 11, and does not equal None.
        /// </summary>
        StopReasonNone,
        User,
        UserInitiated,
        UserRequest,
        VolumeCap,
        VolumeCapExceeded,
        VolumeExceeded
    }
}
