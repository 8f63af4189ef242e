/*
 * Lists the license tiers, with trial and scan-only forms for each.
 */
namespace mireza.Migration.Core.LicenseV2
{
   public enum LicenseType
   {
      None,
      Standard,
      Flamingo,
      StandardTrial,
      FlamingoTrial,
      StandardScanOnly,
      FlamingoScanOnly
   }

   /// <summary>
   /// UserMigrationType is internal, so only this assembly can see it.
   /// </summary>
   internal enum UserMigrationType
   {
      Online,
      OnPremise,
      Archive,
      Restore,
      Backup,
      BackupRestore
   }
}
