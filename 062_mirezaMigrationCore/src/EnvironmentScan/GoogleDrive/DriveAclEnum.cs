/*
 * Lists the Google Drive access roles, from Reader through Organizer.
 */
namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
   public enum DriveAclEnum
   {
      Reader,
      Commenter,
      Writer,
      FileOrganizer,
      Owner,
      Organizer
   }
}
