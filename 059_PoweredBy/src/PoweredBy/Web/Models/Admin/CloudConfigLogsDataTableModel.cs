/*
 * Data table response whose rows are cloud config log models.
 */
using System.Collections.Generic;
using PoweredBy.DataAccess.Models;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Models.Admin
{
    using Newtonsoft.Json;

    public class CloudConfigLogsDataTableModel : BaseDataTableResponse
    {
        /// <summary>
        /// Serialized under the JSON key aaData instead of Items.
        /// </summary>
        [JsonProperty("aaData")]
        public IList<CloudConfigLogsModel> Items { get; set; }
    }
}
