/*
 * Data table response whose rows are cloud config administration item entries.
 */
using System.Collections.Generic;
using PoweredBy.DataAccess.Models;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Models.Admin
{
    using Newtonsoft.Json;

    public class CloudConfigAdministrationDataTableModel : BaseDataTableResponse
    {
        /// <summary>
        /// Newtonsoft reads and writes this list under the JSON key aaData rather than Items.
        /// </summary>
        [JsonProperty("aaData")]
        public IList<CloudConfigAdministrationItemEntry> Items { get; set; }
    }
}
