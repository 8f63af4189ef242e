using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// The Google spaces that a clean-up deleted.
    /// </summary>
    public class DeleteGoogleSpaceResult
    {
        public List<DeleteGoogleSpaceItemResult> DeletedSpaces { get; set; }

        /// <summary>The requested ids whose deletion failed (read from DeletedSpaces).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<DeleteGoogleSpaceItemResult> FailedItems => (DeletedSpaces ?? new List<DeleteGoogleSpaceItemResult>()).FindAll(e => !e.Success);
    }
}
