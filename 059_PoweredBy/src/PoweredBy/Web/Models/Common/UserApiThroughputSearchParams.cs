using System;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Common
{
    /// <summary>
    ///     Params for searching per user api throughput for specific config
    /// </summary>
    public class UserApiThroughputSearchParams
    {
        /// <summary>
        ///     Specific configuration id to be queried.
        /// </summary>
        public Guid ConfigurationId { get; set; }

        /// <summary>
        ///     Specific archive id to be queried.
        /// </summary>
        public int ArchiveId { get; set; }
                        
        /// <summary>
        ///     Users ids to be queried.
        /// </summary>
        public IEnumerable<string> UserIds { get; set; }
    }
}
