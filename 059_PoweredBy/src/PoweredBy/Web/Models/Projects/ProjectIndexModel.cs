/*
 * Bundles a list of ProjectModel entries with a list of ProjectTypeModel entries for one view.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.Projects
{
    public class ProjectIndexModel
    {
        public ProjectIndexModel()
        {
        }

        public List<ProjectModel> Projects { get; set; }

        public List<ProjectTypeModel> ProjectTypes { get; set; }
    }
}
