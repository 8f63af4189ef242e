/*
 * One page of project summaries, linked through the ListProjects template with pageSize kept as an
 * extra template value.
 */
using System.Collections.Generic;
using WebApi.Hal;

namespace PoweredBy.Web.Models.ZenroVoApi.Projects
{
    public class ListProjectModel : PagedRepresentation<ProjectModel>
    {
        public ListProjectModel(IList<ProjectModel> items, int totalResults, int totalPages, int pageNumber, int pageSize)
            : base(items, totalResults, totalPages, pageNumber, pageSize, LinkTemplates.Projects.ListProjects, 
                new { pageSize = pageSize })
        {
        }

        protected override void CreateHypermedia()
        {
            base.CreateHypermedia();
            // Adds a curies link named distributor that points at the rel documentation template,
            // then a distributor link to the projects endpoint.
            Links.Add(new CuriesLink("distributor", "/api/docs/rels/{rel}").ToLink());
            Links.Add(new Link("distributor", "/api/projects"));
        }
    }
}
