using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A migration item that a secondary service is running, and since when.
    /// </summary>
    public class SecondaryServiceProcessingItem
    {
        public string Id { get; set; }
        public DateTime StartTimeUtc { get; set; }
        /// <summary>Worker processes this item runs (its parallel parts included).</summary>
        public int ActiveProcessWorkers { get; set; }
    }
}
