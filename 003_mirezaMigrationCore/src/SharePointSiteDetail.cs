/*
 * Holds a site title and its collection administrators; the administrator list stays null until a
 * caller assigns one.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class SharePointSiteDetail
    {
        private string _title;

        private List<SharePointUser> _collectionAdministrators;

        public string Title { get => _title; set => _title = value; }
        public List<SharePointUser> CollectionAdministrators { get => _collectionAdministrators; set => _collectionAdministrators = value; }
    }
}
