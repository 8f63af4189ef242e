/*
 * Adds remote connection rows to the base data table response.
 */
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using PoweredBy.Web.Models.Common;
using System.Collections.Generic;
using System.Web;

namespace PoweredBy.Web.Models
{
    public class RemoteConnectionsDataTableModel : BaseDataTableResponse
    {
        public RemoteConnectionsDataTableModel() {
           
        }

        /// <summary>
        /// Json.NET writes this list as aaData, the key DataTables reads rows from.
        /// </summary>
        [JsonProperty("aaData")]
        public List<RemoteConnectionModel> Items { get; set; }
    }
}
