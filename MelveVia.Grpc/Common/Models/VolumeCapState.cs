using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core.LicenseV2;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// How much of its licensed volume a project has used, as the primary service reports it.
    /// </summary>
    public class VolumeCapState
    {
        public VolumeCapStatus Status { get; set; }
        public bool Capped { get; set; }
        public bool Trial { get; set; }
        public long CapSize { get; set; }
        public long SizeDocuments { get; set; }
        public float UsedPercentage { get; set; }
        public LicenseType LicenseType { get; set; }
    }
}
