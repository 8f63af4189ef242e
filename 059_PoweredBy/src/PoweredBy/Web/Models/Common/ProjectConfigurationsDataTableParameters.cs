using System;

namespace PoweredBy.Web.Models.Common
{
    /// <summary>
    ///     Project configurations table paremeters.
    /// </summary>
    public class ProjectConfigurationsDataTableParameters : BaseConfigurationsDataTableParameters
    {
        /// <summary>
        ///     Specific project id to be queryed.
        /// </summary>
        [ConfigBinding(ColumnRole.ProjectId)]
        public Guid ProjectId { get; set; }
    }
}
