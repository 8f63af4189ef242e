/*
 * Project summary used as a list item, with its Rel taken from the project template and its Href
 * filled from Id.
 */
using System;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Projects
{
    public class ProjectModel : Representation
    {
        public ProjectModel()
        {
            Rel = LinkTemplates.Projects.Project.Rel;
        }

        public Guid Id { get; set; }
        public string Domain { get; set; }
        
        protected override void CreateHypermedia()
        {
            Href = LinkTemplates.Projects.Project.CreateLink(new {id = Id}).Href;
        }
    }
}
