using System.ComponentModel;

namespace PoweredBy.Domain.Common
{
    /// <summary>
    /// Represents the type of GroupWise server.
    /// </summary>
    public enum GroupWiseVersion
    {
        /// <summary>
        /// GroupWise 6.5.6
        /// </summary>
        [Description("Novell GroupWise 6.5.6")]
        GroupWise656,

        /// <summary>
        /// GroupWise 7
        /// </summary>
        [Description("Novell GroupWise 7.0.3+")]
        GroupWise70,

        /// <summary>
        /// GroupWise 8
        /// </summary>
        [Description("Novell GroupWise 8 to 2012")]
        GroupWise80,

        /// <summary>
        /// GroupWise 2014
        /// </summary>
        [Description("Novell GroupWise 2014+")]
        GroupWise2014
    }
}
