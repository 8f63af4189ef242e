/*
 * Carries a license key alongside a configuration id, which is tagged with the ConfigurationId
 * binding role.
 */
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class LicenseUpdateParameters
    {
        public LicenseUpdateParameters()
        {
        }

        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }

        public string Key { get; set; }
    }
}
