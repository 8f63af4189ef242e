namespace mireza.Migration.Core
{
  /// <summary>
  /// Utilities for applying Google Drive ACLs
  /// </summary>
  public class GoogleAcl
  {
    /// <summary>
    /// User can comment
    /// </summary>
    public const string DriveAclRoleCommenter = "commenter";

    /// <summary>
    /// User is the owner
    /// </summary>
    public const string DriveAclRoleOwner = "owner";

    /// <summary>
    /// User is an editor
    /// </summary>
    public const string DriveAclRoleWriter = "writer";

    /// <summary>
    /// User can view
    /// </summary>
    public const string DriveAclRoleReader = "reader";
    /// <summary>
    /// User is an organizer of the shared drive
    /// </summary>
    public const string SharedDriveAclRoleOrganizer = "organizer";

    /// <summary>
    /// User is a file organizer of the shared drive
    /// </summary>
    public const string SharedDriveAclRoleFileOrganizer = "fileOrganizer";
  }
}
