namespace ObbeNo.FolderExplorerService
{
    using ObbeNo.DataAccess.Repositories;
    using ObbeNo.MigrationService.Common;
    using ObbeNo.MigrationService.Common.Dependencies;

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
