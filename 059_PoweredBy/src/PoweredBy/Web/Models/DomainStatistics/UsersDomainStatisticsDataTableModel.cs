using Newtonsoft.Json;
using PoweredBy.Web.Models.Common;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.DomainStatistics {
    /// <summary>
    /// Paged response for a DataTables grid of per-user domain statistics.
    /// </summary>
    public class UsersDomainStatisticsDataTableModel : BaseDataTableResponse {
        public UsersDomainStatisticsDataTableModel() { }
        /// <summary>
        /// Gets or sets the list of items to be returned in the DataTable format.
        /// </summary>
        [JsonProperty("aaData" )]
        public IList<UserDomainStatisticsModel> Items {
            get; set;
        }
    }
}
