/*
 * Sorts mail folders into the standard ones, with everything else as Other.
 */
namespace mireza.Migration.Core.Enums
{
   public enum FolderLocation
   {
      Inbox, Sent, Drafts, Deleted, Other
   }
}
