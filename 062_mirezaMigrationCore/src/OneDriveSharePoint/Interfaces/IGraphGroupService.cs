/*
 * Declares Microsoft 365 group checks: testing a group by email and removing an admin.
 */
namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   public interface IGraphGroupService
   {
      void TestO365Group(string o365GroupEmail, bool checkIsSharePointTestShouldRun);

      void CheckRemoveAdminO365Group(UserConfiguration userConfiguration);
   }
}
