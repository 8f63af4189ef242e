namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// VolumeCapStatus as the callers of the gRPC channel use it.
    /// </summary>
    public enum VolumeCapStatus
    {
        ApproachingSoftLimit,
        Below80,
        Capped,
        Close,
        Error,
        Exceeded,
        ExceededByClaims,
        ExceededCap,
        HardLimitReached,
        NotSupportedVolumeCheck,
        Over110,
        Over80,
        OverTolerance,
        ReachedCap,
        SoftLimitReached,
        UnableToCalculate
    }
}
