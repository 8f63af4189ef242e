/*
 * Carries the inputs for a new configuration: its name, a project id tagged with the ProjectId
 * binding role, a destination platform given as an integer, and a migration phase localized
 * through resource keys.
 */
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class NewConfigurationModel
    {
        public NewConfigurationModel()
        {
        }

        public string ConfigurationName { get; set; }

        [ConfigBinding(ColumnRole.ProjectId)]
        public Guid ProjectId { get; set; }
        public int DestinationPlatform { get; set; }

        [Localization("Common.Migration_Phase", "Common.Migration_Phase_Desc")]
        public MigrationPhase MigrationPhase { get; set; }
    }
}
