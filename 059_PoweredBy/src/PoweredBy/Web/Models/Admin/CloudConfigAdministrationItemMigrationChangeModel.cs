/*
 * Request models that turn migration on or off, either for one import name or for a set of import
 * names.
 */
using System;
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.Admin
{
    public class CloudConfigAdministrationItemMigrationChangeModel
    {
        public string ImportName { get; set; }
        public Guid ProjectId { get; set; }
        public bool Migrate { get; set; }
    }

    /// <summary>
    /// The bulk variant also carries the configuration id, search text and total count along with
    /// the names.
    /// </summary>
    public class CloudConfigAdministrationItemsMigrationChangeAllModel
    {
        public System.Collections.Generic.Dictionary<string, int> ImportNames { get; set; }
        public Guid ConfigurationId { get; set; }
        public Guid ProjectId { get; set; }
        public bool Migrate { get; set; }
        public string Search { get; set; }
        public int TotalCount { get; set; }
    }
}
