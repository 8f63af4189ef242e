/*
 * Settings a OneDrive or SharePoint reader needs: hybrid and team-site switches, the
 * authentication URL, host and domain URLs, the folder path, and the user id and email.
 */
using System.Net.Http;
using mireza.Migration.Core;
#pragma warning disable 612, 618

namespace mireza.Migration.ExchangeWS
{
    public interface IOneDriveConfig
    {
        bool IsHybrid { get; }
        bool IsTeamSite { get; }

        string AuthenticateUrl { get; set; }

        string MySharePointDomain { get; }
        string MySharePointHost { get; }
        string SharePointHost { get; }

        string OneDriveFolderPath { get; set; }
        string SharePointUserId { get; }
        string UserEmail { get; }
    }
}
