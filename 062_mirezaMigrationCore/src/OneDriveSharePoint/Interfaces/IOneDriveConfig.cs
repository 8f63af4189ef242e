/*
 * Declares the OneDrive settings for one user: team site flag, URLs, SharePoint user id, email,
 * domain and list title.
 */
namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   public interface IOneDriveConfig
   {
      bool IsTeamSite { get; }
      string AuthenticateUrl { get; set; }
      string ServerRelativeUrl { get; set; }
      string SharePointUserId { get; }
      string UserEmail { get; }
      string DomainName { get; }
      string ListTitle { get; set; }
   }
}
