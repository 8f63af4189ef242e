using PoweredBy.Common.Models;
using System.Collections.Generic;
using System.Web;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Request body for creating configurations in a batch from the listed ids.
    /// </summary>
    public class BatchCreateModel
    {
        public List<int> Ids { get; set; }
        public string ConfigurationName { get; set; }
        public string Tags { get; set; }
        public BatchConfigurationType BatchConfigurationType { get; set; }
    }
}
