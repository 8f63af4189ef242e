/*
 * Holds two lists of MVC SelectListItem entries for dropdowns, one for projects and one for
 * configuration batches.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace PoweredBy.Web.Models.RemoteConnections
{
    public class ProjectBatchesModel
    {
        public ProjectBatchesModel() { }
        
        public IList<SelectListItem> Projects { get; set; }
        public IList<SelectListItem> ConfigBatches { get; set; }
    }
}
