/*
 * Query for administration items by configuration and project, with optional search text and a
 * total count.
 */
using System;

namespace PoweredBy.Web.Models.Admin
{
    public class GetCloudConfigAdministrationItemsModel
    {
        public Guid ConfigurationId { get; set; }
        public Guid ProjectId { get; set; }
        public string Search { get; set; }
        public int TotalCount { get; set; }
    }
}
