/*
 * Carries a license key alongside a project id, which is tagged with the ProjectId binding role
 * rather than ConfigurationId.
 */
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class ProjectLicenseUpdateParameters
    {
        public ProjectLicenseUpdateParameters()
        {
        }

        [ConfigBinding(ColumnRole.ProjectId)]
        public Guid ProjectId { get; set; }

        public string Key { get; set; }
    }
}
