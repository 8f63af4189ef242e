/*
 * Carries identifiers and a callback for reading a single item from one list. The constructor
 * checks the list id and site URL, and the site URL cannot change afterwards.
 */
namespace mireza.Migration.Core.OneDriveSharePoint
{
    public class GetItemArgs
    {
        public GetItemArgs(string listUniqueId, string siteUrl)
        {
            // Here listUniqueId is checked first, so when both are empty the error names it.
            mireza.Common.ThrowIf.Argument.IsEmpty(listUniqueId, nameof(listUniqueId));
            mireza.Common.ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

            this.ListUniqueId = listUniqueId;
            this.SiteUrl = siteUrl;
        }

        public InternalSharePointList Library { get; set; }

        public string ListUniqueId { get; set; }

        public Delegates.ProcessOneDriveItemDelegate ProcessItem { get; set; }

        public int RetryCount { get; set; }

        public string SiteUrl { get; }

        public IUserStatistics Statistics { get; set; }

        public string UserId { get; set; }

        public SharePointDocumentLibrary LibraryTitle { get; set; }

        public string ListServerRelativeUrl { get; set; }

        public string GoogleFolder { get; set; }

        public bool IsGoogle { get; set; }

        public System.Guid UniqueId { get; set; }

        public string ServerRelativeFolderUrl { get; set; }

        public int ListItemId { get; set; }

        /// <summary>
        /// Defaults to true, unlike the other flags, which start false.
        /// </summary>
        public bool IncludeDescriptionColumn { get; set; } = true;
    }
}
