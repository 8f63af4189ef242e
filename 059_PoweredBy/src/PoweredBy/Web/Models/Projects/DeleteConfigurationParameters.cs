/*
 * Carries a configuration id tagged with the ConfigurationId binding role, and a
 * DeleteConfigurationType that selects the kind of deletion requested.
 */
using PoweredBy.Common.Models;
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class DeleteConfigurationParameters
    {
        public DeleteConfigurationParameters()
        {
        }

        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }

        public DeleteConfigurationType DeleteConfigurationType { get; set; }
    }
}
