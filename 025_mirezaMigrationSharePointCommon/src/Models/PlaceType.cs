/*
 * Lists place kinds, each tagged with its Graph OData type name.
 */
using System.ComponentModel;

namespace mireza.Migration.SharePoint.Common.Models
{
    public enum PlaceType
    {
        [Description("microsoft.graph.room")]
        Room,
    }
}
