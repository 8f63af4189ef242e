/*
 * Lists GroupWise versions as zero-based values, each tagged with a Description label; GroupWise80
 * alone covers releases 8 through 2012.
 */
using System.Web;
using System.ComponentModel;
namespace PoweredBy.Web.Common
{
    public enum GroupWiseVersion
    {
        [Description("Novell GroupWise 6.5.6")]
        GroupWise656 = 0,
        [Description("Novell GroupWise 7.0.3+")]
        GroupWise70 = 1,
        [Description("Novell GroupWise 8 to 2012")]
        GroupWise80 = 2,
        [Description("Novell GroupWise 2014")]
        GroupWise2014 =  3
    }
}
