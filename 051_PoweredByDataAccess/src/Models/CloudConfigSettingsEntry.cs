/*
 * Per-project cloud-config settings row with an int key, a domain, and flags for cloud config and
 * forced migration.
 */
using System;

namespace PoweredBy.DataAccess.Models
{
    public class CloudConfigSettingsEntry : EntityBase<int>
    {
        public Guid ProjectId { get; set; }
        public bool IsSelected { get; set; }
        public string Domain { get; set; }
        public bool EnabledCloudConfig { get; set; }
        public bool EnabledForceMigration { get; set; }
    }
}
