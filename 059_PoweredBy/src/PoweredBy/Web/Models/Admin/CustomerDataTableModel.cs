using System.Collections.Generic;
using Newtonsoft.Json;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Models.Admin
{
    /// <summary>
    /// DataTables response page of customers, serialized under "aaData".
    /// </summary>
    public class CustomerDataTableModel : BaseDataTableResponse
    {
        /// <summary>
        /// Gets or sets AA Data - list of customer data
        /// </summary>
        [JsonProperty("aaData")]
        // ReSharper disable once InconsistentNaming
        public IList<CustomerModel> Items { get; set; }
    }
}
