/*
 * Declares the license checks: a check that throws on a bad state, lookups of state and data by
 * key, and a record that a user's migration is starting.
 */
namespace mireza.Migration.Core.LicenseV2
{
   public interface IServerLicenseVerifier
   {
      void CheckLicenseStateAndThrow(Configuration configuration, string key);

      LicenseState GetLicenseState(
         string key,
         string domain,
         MigrationPlatformExport exportPlatform,
         MigrationPlatformImport importPlatform);

      DomainLicenseData GetLicenseData(string key);

      /// <summary>
      /// Takes both stable id and user id plus export and import types, so license use can be
      /// recorded per user and direction.
      /// </summary>
      void UserMigrationStarting(
         Configuration configuration,
         string userId,
         string stableId,
         UserType exportType,
         UserType importType,
         bool isDesktop);
   }
}
