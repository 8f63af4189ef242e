/*
 * Carries a request to copy a configuration: a configuration name, a configuration id tagged with
 * the ConfigurationId binding role, and a migration phase whose label and description come from
 * the Localization attribute's resource keys.
 */
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class CopyConfigurationModel
    {
        public CopyConfigurationModel()
        {
        }

        public string ConfigurationName { get; set; }

        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }

        [Localization("Common.Migration_Phase", "Common.Migration_Phase_Desc")]
        public MigrationPhase MigrationPhase {get;set;}
    }
}
