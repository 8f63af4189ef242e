/*
 * Pairs a platform connection type with the platform groups listed under it.
 */
using System.Collections.Generic;
using mireza.Migration.Core;

namespace PoweredBy.Web.Models.Connections
{
    public class AvailablePlatformListModel
    {
        public PlatformConnectionType PlatformConnectionType { get; set; }
        public IEnumerable<PlatformGroup>  Items { get; set; }
    }
}
