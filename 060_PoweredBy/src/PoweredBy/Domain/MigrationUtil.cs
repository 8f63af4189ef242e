using mireza.Migration.Core;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Domain
{
    /// <summary>
    /// Decides whether a test connection also checks SharePoint Online for one direction of a
    /// project: only when that side is Microsoft 365 online (on-premise SharePoint has no app-only
    /// token, as ConfigurationResolver sets) and some migration item of the project has its drive
    /// (documents) option selected, which is what moves files to or from SharePoint/OneDrive.
    /// </summary>
    public class MigrationUtil : IMigrationUtil
    {
        private readonly IMigrationItemRepository _migrationItemRepository;

        public MigrationUtil(IMigrationItemRepository migrationItemRepository)
        {
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        }

        public bool CheckIsSharePointTestShouldRun(Guid configurationId, Configuration configuration, bool isExport)
        {
            if (configuration == null || configuration.IsSharePointOnPremise(isExport))
            {
                return false;
            }

            var isOffice365 = isExport
                ? configuration.MigrationPlatform == MigrationPlatformExport.Office365
                : configuration.MigrationPlatformImport == MigrationPlatformImport.Office365;

            return isOffice365 && _migrationItemRepository.AnyItemsHasSelectedDriveOption(configurationId);
        }
    }
}
