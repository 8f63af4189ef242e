using System.Collections.Generic;
using Newtonsoft.Json;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Models.Admin
{
    /// <summary>
    /// DataTables response page of users, serialized under the "aaData" key.
    /// </summary>
    public class AdminUsersDataTableModel : BaseDataTableResponse
    {
        /// <summary>
        /// Gets or sets AA Data - list of user
        /// </summary>
        [JsonProperty("aaData")]
        // ReSharper disable once InconsistentNaming
        public IList<UserAdminModel> Items { get; set; }
    }
}
