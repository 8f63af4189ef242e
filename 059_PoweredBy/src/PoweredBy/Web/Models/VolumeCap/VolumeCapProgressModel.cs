/*
 * Volume cap usage: whether a cap applies, whether it is exceeded, a message, and the share used.
 */
namespace PoweredBy.Web.Models.VolumeCap
{
    public class VolumeCapProgressModel
    {
        public bool Capped { get; set; }
        public bool IsOver { get; set; }
        public string Message { get; set; }
        public float UsedPercentage { get; set; }
    }
}
