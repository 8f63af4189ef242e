using PoweredBy.DataAccess.Repositories.Interfaces;
namespace PoweredBy.FolderExplorerService
{
    using PoweredBy.DataAccess.Repositories;
    using PoweredBy.MigrationService.Common;
    using PoweredBy.MigrationService.Common.Dependencies;

    /// <summary>
    /// Allows the consumer to return the dependencies used in this service.
    /// </summary>
    public interface IFolderExplorerDependencies : IBaseServiceDependencies, ICommonDependencies
    {
        /// <summary>
        /// Gets an instance of <see cref="IMigrationItemRepository"/>.
        /// </summary>
        IMigrationItemRepository MigrationItemRepository { get; }
    }
}
