/*
 * Records whether a scanned item is missing or extra.
 */
namespace mireza.Migration.Core.EnvironmentScan
{
   public enum DifferenceType
   {
      Missing, Extra
   }
}
