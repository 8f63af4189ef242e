/*
 * Data row for the MSI settings of one cloud-config file, tied to a project and file id.
 */
using System;

namespace PoweredBy.DataAccess.Models
{
    public class CloudConfigMsiSettingsEntry
    {
        public Guid ProjectId { get; set; }
        public Guid FileId { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
        public string ServiceUrl { get; set; }
        public string MsiFilePath { get; set; }
    }
}
