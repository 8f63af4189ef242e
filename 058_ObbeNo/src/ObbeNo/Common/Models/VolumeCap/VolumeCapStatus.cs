/*
 * Volume cap states; Off is zero and therefore the default.
 */
namespace PoweredBy.Common.Models.VolumeCap
{
    public enum VolumeCapStatus
    {
        Off,
        Ok,
        NearLimit,
        OverLimitAllowed,
        OverLimit,
        Error
    }
}
