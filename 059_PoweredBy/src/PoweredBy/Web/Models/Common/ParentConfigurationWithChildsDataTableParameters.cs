using System;

namespace PoweredBy.Web.Models.Common
{
    /// <summary>
    ///     Parent configuration with its childs table paremeters.
    /// </summary>
    public class ParentConfigurationWithChildsDataTableParameters : BaseConfigurationsDataTableParameters
    {
        /// <summary>
        ///     Specific configuration id to be queryed.
        /// </summary>
        [ConfigBinding(ColumnRole.ConfigurationId)]
        public Guid ConfigurationId { get; set; }
    }
}
