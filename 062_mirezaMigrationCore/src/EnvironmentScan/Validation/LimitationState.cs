/*
 * Values are explicit and not contiguous (10, 11, 12, 100, 1000), so code must not assume they run
 * in sequence.
 */
namespace mireza.Migration.Core.EnvironmentScan.Validation
{
   public enum LimitationState
   {
      None = 0,
      Naming = 0xA,
      Parents = 0xB,
      UnknownSize = 0xC,
      Permissions = 0x64,
      Invalid = 0x3E8
   }
}
