using System.Collections.Generic;
using Newtonsoft.Json;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Models.Archive
{
    /// <summary>
    /// DataTables response page of archive runs, serialized under "aaData".
    /// </summary>
    public class ArchiveDataTableModel : BaseDataTableResponse
    {
        /// <summary>
        /// Gets or sets AA Data - list of user
        /// </summary>
        [JsonProperty("aaData")]
        // ReSharper disable once InconsistentNaming
        public IList<ArchiveModel> Items { get; set; }
    }
}
