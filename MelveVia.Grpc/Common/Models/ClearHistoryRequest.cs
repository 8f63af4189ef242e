using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Clears the migration history of the given migration items.
    /// </summary>
    public class ClearHistoryRequest : DomainToolsRequest
    {
        /// <summary>
        /// Import names of the items whose history is cleared; none clears all of the project.
        /// </summary>
        public new List<string> Ids { get; set; }
    }
}
