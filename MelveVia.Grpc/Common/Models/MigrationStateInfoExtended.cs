using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The state of a migration together with its volume cap.
    /// </summary>
    public class MigrationStateInfoExtended
    {
        public MigrationStateInfo MigrationStateInfo { get; set; }
        public VolumeCapState VolumeCapState { get; set; }
    }
}
