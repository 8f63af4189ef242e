using System.Collections.Generic;
using Newtonsoft.Json;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Models.Admin
{
    /// <summary>
    /// DataTables response page of audit entries, serialized under "aaData".
    /// </summary>
    public class AuditDataTableModel : BaseDataTableResponse
    {
        /// <summary>
        /// Gets or sets AA Data - list of audit data
        /// </summary>
        [JsonProperty("aaData")]
        // ReSharper disable once InconsistentNaming
        public IList<AuditModel> Items { get; set; }
    }
}
