using System;

namespace PoweredBy.Web.Models.Common
{
    /// <summary>
    ///     Users domain statistics table paremeters.
    /// </summary>
    public class UsersDomainStatisticsTableParameters : BaseDataTableParameters
    {
        /// <summary>
        ///     Specific project id to be queryed.
        /// </summary>
        [ConfigBinding(ColumnRole.ProjectId)]
        public Guid ProjectId { get; set; }
    }
}
