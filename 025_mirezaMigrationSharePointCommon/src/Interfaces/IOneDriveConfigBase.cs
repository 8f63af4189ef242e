/*
 * Holds the settable domain, authenticate URL and server-relative URL, plus a read-only list title
 * and team-site flag.
 */
using System;

namespace mireza.Migration.SharePoint.Common.Interfaces
{
    public interface IOneDriveConfigBase
    {
        string DomainName { get; set; }

        string AuthenticateUrl { get; set; }

        string ServerRelativeUrl { get; set; }
        string ListTitle { get; }
        Boolean IsTeamSite { get;  }
    }
}
