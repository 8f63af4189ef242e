/*
 * Holds a count for each permission level and sums them by reflection over the object's
 * properties.
 */
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.SharePoint
{
    /// <summary>
    /// Contains permission counts
    /// </summary>
    public class SharePointPermissionCount
    {
        public SharePointPermissionCount() 
        { 
        }

        public long GetTotalCount()
        {
            long total = 0;
            // Every public long property is summed, including any a subclass adds. For example,
            // FullControl 2 and Read 3, with the rest at 0, give 5.
            var longProperties = GetType().GetProperties().Where(o => o.PropertyType == typeof(long));
            foreach (var prop in longProperties)
            {
                total += (long)prop.GetValue(this);
            }

            return total;
        }

        public long FullControl { get; set; }

        public long Design { get; set; }

        public long Edit { get; set; }

        public long Contribute { get; set; }

        public long Read { get; set; }

        public long NotFound { get; set; }

        public long Viewer { get; set; }
    }
}
