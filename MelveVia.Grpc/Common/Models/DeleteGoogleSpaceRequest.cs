using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Deletes the Google spaces created for the given migration items.
    /// </summary>
    public class DeleteGoogleSpaceRequest : BaseToolsRequest
    {
        /// <summary>The source space ids (migration items' import names) whose mappings are deleted.</summary>
        public new List<string> Ids { get; set; }
    }
}
