using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A tools request that concerns one connection of a project (token caches, mappings).
    /// </summary>
    public class DomainToolsRequest : BaseToolsRequest
    {
        public int ConnectionId { get; set; }
        public bool? Enabled { get; set; }
    }
}
