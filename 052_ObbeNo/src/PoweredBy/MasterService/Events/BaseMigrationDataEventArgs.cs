/*
 * Base data for migration events: the migration id, its configuration, the project id, and the
 * domain and configuration names.
 */
using System;
using mireza.Migration.Core;

namespace PoweredBy.MasterService.Events
{
    public class BaseMigrationDataEventArgs : EventArgs
    {
        public string MigrationId { get; set; }
        public Configuration Configuration { get; set; }
        public Guid ProjectId { get; set; }
        public string DomainName { get; set; }
        public string ConfigurationName { get; set; }
    }
}
