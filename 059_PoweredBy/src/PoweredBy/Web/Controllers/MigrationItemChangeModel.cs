/*
 * Request body carrying item ids, whether to migrate them, and an item type as plain text.
 */
using System.Collections.Generic;
using mireza.Common.Enums;

namespace PoweredBy.Web.Controllers
{
    public class MigrationItemChangeModel
    {
        public List<int> Ids { get; set; }

        public bool Migrate { get; set; }

        public string Type { get; set; }
    }
}
