/*
 * Wraps a page of ProjectConfigurationModel rows on top of BaseDataTableResponse. JsonProperty
 * renames Items to aaData, the key DataTables reads rows from.
 */
using Newtonsoft.Json;
using PoweredBy.Web.Models.Common;
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Projects
{
    public class ProjectConfigurationsDataTableModel : BaseDataTableResponse
    {
        public ProjectConfigurationsDataTableModel()
        {
        }

        [JsonProperty("aaData")]
        public IList<ProjectConfigurationModel> Items { get; set; }
    }
}
