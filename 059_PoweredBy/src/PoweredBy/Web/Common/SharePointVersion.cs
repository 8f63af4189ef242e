/*
 * Lists SharePoint versions as values numbered 0 to 3, each tagged with a Description attribute
 * holding a readable label.
 */
using System.Web;
using System.ComponentModel;
namespace PoweredBy.Web.Common
{
    public enum SharePointVersion
    {
        [Description("SharePoint 2007")]
        SharePoint2007 = 0,
        [Description("SharePoint 2010")]
        SharePoint2010 = 1,
        [Description("SharePoint 2013")]
        SharePoint2013 = 2,
        [Description("SharePoint 2016")]
        SharePoint2016 = 3
    }
}
