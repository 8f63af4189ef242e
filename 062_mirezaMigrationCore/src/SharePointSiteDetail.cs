/*
 * Holds a site's title and a list of users. The list is exposed as CollectionAdministrators but
 * stored in _ownersAndMembers. It is null until assigned and is returned by reference, not copied.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core
{
    public class SharePointSiteDetail
    {
        private string _title;
        private List<SharePointUser> _ownersAndMembers;

        public SharePointSiteDetail()
        {
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public List<SharePointUser> CollectionAdministrators
        {
            get
            {
                return _ownersAndMembers;
            }
            set
            {
                _ownersAndMembers = value;
            }
        }
    }
}
