/*
 * Request body carrying a list of item ids and whether to migrate them.
 */
namespace PoweredBy.Web.Controllers
{
    using System.Collections.Generic;

    public class MigrationChangeModel
    {
        public List<int> Ids { get; set; }

        public bool Migrate { get; set; }
    }

}
