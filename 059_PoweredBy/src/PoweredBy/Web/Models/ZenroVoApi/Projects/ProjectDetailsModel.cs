/*
 * Full project view returned as a HAL resource. It shares the Rel of the project link template,
 * builds its Href from Id, and carries its license data and migration summaries.
 */
using mireza.Migration.Core.LicenseV2;
using System;
using System.Collections.Generic;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Projects
{
    public class ProjectDetailsModel : Representation
    {
        public ProjectDetailsModel()
        {
            Rel = LinkTemplates.Projects.Project.Rel;
        }

        public Guid Id { get; set; }

        public string Domain { get; set; }
        public bool IsArchived { get; set; }

        public string LicenseKey { get; set; }
        
        public DomainLicenseData DomainLicense { get; set; }
        public IList<ProjectMigrationModel> Migrations { get; set; }

        protected override void CreateHypermedia()
        {
            // Href is built from Id, so Id must be set before hypermedia is generated.
            Href = LinkTemplates.Projects.Project.CreateLink(new {id = Id}).Href;
        }
    }
}
