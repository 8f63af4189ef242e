using System;
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// A request to the tools of the migration service.
    /// </summary>
    public class BaseToolsRequest : BaseServiceRequest
    {
        public Guid ConfigurationId { get; set; }
        public Guid ProjectId { get; set; }
        public List<int> Ids { get; set; }
    }
}
