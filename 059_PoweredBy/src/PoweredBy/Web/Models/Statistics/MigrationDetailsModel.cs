/*
 * Adds rows of migration result data to the base data table response.
 */
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Web.Models.Common;
using System.Collections.Generic;
using System.Web;

namespace PoweredBy.Web.Models.Statistics
{
    public class MigrationDetailsModel : BaseDataTableResponse
    {
        public MigrationDetailsModel() {

        }

        /// <summary>
        /// Serialized as aaData, so DataTables reads this list as the table's rows.
        /// </summary>
        [JsonProperty("aaData")]
        public List<MigrationResultData> Details { get; set; }
    }
}
