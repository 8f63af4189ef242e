using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The items a secondary service runs, per migration, and whether it is also the primary.
    /// </summary>
    public class SecondaryServiceStateResult
    {
        public Dictionary<string, List<SecondaryServiceProcessingItem>> State { get; set; }
        public bool IsPrimary { get; set; }
    }
}
