using Newtonsoft.Json;
using PoweredBy.Web.Models.Projects;

namespace PoweredBy.Web.Models.Common
{
    /// <summary>
    /// Table query that adds the project configuration type to the shared paging and sorting
    /// fields.
    /// </summary>
    public class BaseConfigurationsDataTableParameters : BaseDataTableParameters
    {
        public ProjectConfigurationType ProjectType { get; set; }

        /// <summary>The configuration that the child view lists first (sent by the browser).</summary>
        public string ConfigurationName { get; set; }
    }
}
