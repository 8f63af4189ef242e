/*
 * Carries a project id and a configuration id as a pair of GUIDs.
 */
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class AddProjectModel
    {
        public AddProjectModel()
        {
        }

        public Guid ProjectId { get; set; }
        public Guid ConfigurationId { get; set; }

    }
}
