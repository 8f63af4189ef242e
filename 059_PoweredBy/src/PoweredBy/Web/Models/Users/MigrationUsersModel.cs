/*
 * Extends the data-table response with user rows serialized as aaData, an import-in-progress flag,
 * a total of items to migrate and an integer list.
 */
namespace PoweredBy.Web.Models.Users
{
    using System.Collections.Generic;
    using PoweredBy.Web.Models.Common;
    using Newtonsoft.Json;

    public class MigrationUsersModel : BaseDataTableResponse
    {
        public bool ImportItemsInProgress { get; set; }
        public int TotalMigrateItems { get; set; }

        [JsonProperty("aaData")]
        public IList<UserModel> Users { get; set; }

        public List<int> DistributionListItems { get; set; }
    }
}
