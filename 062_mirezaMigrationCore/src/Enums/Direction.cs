/*
 * Marks whether an operation moves data in (Import) or out (Export).
 */
namespace mireza.Migration.Core.Enums
{
   public enum Direction
   {
      Import,
      Export
   }
}
