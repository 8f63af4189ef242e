/*
 * Tells a mail scan from a file scan.
 */
namespace mireza.Migration.Core.Enums
{
   public enum ScanType
   {
      Mail,
      File
   }
}
