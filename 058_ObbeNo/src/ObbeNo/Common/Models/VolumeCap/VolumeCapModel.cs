namespace PoweredBy.Common.Models.VolumeCap
{
    /// <summary>
    /// Volume cap state as the portal shows it (capped, over the cap, message, percentage used):
    /// the same shape as the domain's VolumeCapProgressModel.
    /// </summary>
    public class VolumeCapModel : PoweredBy.Domain.VolumeSizeValidator.VolumeCapProgressModel
    {
    }
}
