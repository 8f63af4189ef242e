/*
 * Builds SharePoint REST request URLs by joining a site URL with fixed API paths. Nothing here
 * sends a request, escapes input or checks the site URL, so a site URL with a trailing slash gives
 * a doubled slash in the result.
 */
namespace mireza.Migration.SharePoint.Common
{
    public static class EndPoints
    {
        public static class Group
        {
            public static string Groups(string targetSiteUrl)
            {
                // The account name is not part of this URL; it is bound through the @v alias,
                // whose value the caller must add as a query parameter.
                return targetSiteUrl + "/_api/SP.Directory.DirectorySession/Group/FindByAccountName(accountName=@v)";
            }
        }

        public static class List
        {
            /// <summary>
            /// The list Guid goes into GetById, so the library is found by its unique id.
            /// </summary>
            public static string GetDocumentLibraryItems(string targetSiteUrl, System.Guid listUniqueId)
            {
                // Guids are written in their default hyphenated form inside the quotes; the list
                // URL, expand and view fields come from shared constants.
                return string.Format("{0}/_api/lists/GetById('{1}')/RenderListDataAsStream?@listUrl='{2}'&$expand={3}&{4}",
                    targetSiteUrl, listUniqueId, SharePointObjectConstants.ListUrl, SharePointObjectConstants.ExpandString, SharePointObjectConstants.ViewFieldsString);
            }
        }

        public static class SharingLink
        {
            /// <summary>
            /// The item Guid is passed to GetItemByUniqueId, which looks the item up by its unique id.
            /// </summary>
            public static string ShareLink(string targetSiteUrl, System.Guid listUniqueId, System.Guid itemId)
            {
                return string.Format("{0}/_api/web/lists/GetById('{1}')/GetItemByUniqueId('{2}')/sharepointcompactpersonalitem.ShareLink",
                    targetSiteUrl, listUniqueId, itemId);
            }
            public static string UnshareLink(string targetSiteUrl, System.Guid listUniqueId, System.Guid itemId)
            {
                return string.Format("{0}/_api/web/lists/GetById('{1}')/GetItemByUniqueId('{2}')/sharepointcompactpersonalitem.UnshareLink",
                    targetSiteUrl, listUniqueId, itemId);
            }
        }

        public static class User
        {
            public static string Users(string targetSiteUrl, string query)
            {
                // The query is appended with no separator, so it must bring its own, such as a
                // leading question mark.
                return targetSiteUrl + "/_api/SP.UserProfiles.PeopleManager/searchpeople" + query;
            }
        }
    }
}
