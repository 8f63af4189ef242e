/*
 * Holds the source type and item type of an export, both fixed at construction, plus a site URL
 * that can be set afterwards; none of the values are validated.
 */
using mireza.Common;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class MigrationApiExportSettings
    {
        private readonly string apiSourceType;

        private readonly string itemType;
        private string siteUrl;

        public MigrationApiExportSettings(string apiSourceType, string itemType)
        {
            this.apiSourceType = apiSourceType;
            this.itemType = itemType;
        }

        public string ApiSourceType => apiSourceType;

        public string ItemType => itemType;

        public string SiteUrl { get => siteUrl;  set => siteUrl = value; }
    }
}
