/*
 * Drive access levels, numbered 0 to 5 in declaration order.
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
