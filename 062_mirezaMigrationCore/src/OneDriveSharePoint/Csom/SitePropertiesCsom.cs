/*
 * Holds a site's URL and title, both null until set.
 */
namespace mireza.Migration.Core.OneDriveSharePoint.Csom
{
    public class SitePropertiesCsom
    {
        public string Url { get; set; }

        public string Title { get; set; }
    }
}
