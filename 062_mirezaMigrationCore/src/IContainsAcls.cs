using System.Collections.Generic;

namespace mireza.Migration.Core
{
    /// <summary>
    /// An item (document, site) with an access control list.
    /// </summary>
    public interface IContainsAcls
    {
        string AclUri { get; set; }

        List<AclItem> AclList { get; set; }
    }
}
