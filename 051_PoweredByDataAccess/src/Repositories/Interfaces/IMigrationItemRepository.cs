/*
 * Audited store of a configuration's migration items, keyed by int id. It offers filtered and
 * paged reads, bulk replacement of a configuration's items, and batch edits of the migrate flag,
 * import type and priority. It also covers deletion, validation and summaries. Each write takes
 * the acting user's Guid, and one insert overload joins a transaction the caller supplies.
 */
using System.Data;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IMigrationItemRepository : IAuditRepository<MigrationItem, int>
{
    IEnumerable<MigrationItem> GetByConfigurationId(Guid configurationId, MigrationItemsFilter filter = null);
    /// <summary>
    /// Like GetByConfigurationId, but the result also carries the total item count.
    /// </summary>
    PagedMigrationItemResult GetByConfigurationIdWithTotalItems(Guid configurationId, MigrationItemsFilter filter = null);
    /// <summary>
    /// Returns only ids for the same optional filter, in the int form that the id-list methods
    /// below take.
    /// </summary>
    List<int> GetIds(Guid configurationId, MigrationItemsFilter filter = null);
    MigrationItem GetById(int id);
    /// <summary>
    /// By default the items are not overwritten, the configuration fields are updated and
    /// migrateDrive is true. With overwrite and isItemsRemovalAllowed false, stored items that the
    /// new list does not name (by ExportName) are kept.
    /// </summary>
    void SetMigrationItemsForConfiguration(Guid configurationId, Guid userId, IEnumerable<MigrationItem> migrationItems, bool overwrite = false, bool skipUpdateConfigurationFields = false,
        bool migrateDrive = true, bool isItemsRemovalAllowed = true);
    /// <summary>
    /// Runs in the caller's connection and transaction, so these inserts commit or roll back with
    /// the caller's other work.
    /// </summary>
    void InsertItemsForConfiguration(Guid configurationId, Guid userId, IEnumerable<MigrationItem> migrationItems, IDbConnection connection, IDbTransaction transaction);
    void ChangeMigrateFlag(Guid configurationId, Guid userId, IEnumerable<int> ids, bool migrate);
    /// <summary>
    /// Applies one import type and one flags value to every listed id.
    /// </summary>
    void ChangeImportType(Guid configurationId, Guid userId, IEnumerable<int> ids, int importType, MigrationItemFlags flags);
    void ChangeImportItemType(Guid configurationId, Guid userId, IEnumerable<int> ids, bool migrate, string migrateItemType);
    void DeleteMigrationItems(Guid configurationId, Guid userId, IEnumerable<int> ids);
    void DeleteMigrationItems(Guid configurationId, Guid userId);
    void DeleteMigrationItemsNotType(Guid configurationId, Guid userId, int exportType);
    /// <summary>
    /// Acts on a single item id, unlike the batch methods around it that take id lists.
    /// </summary>
    void SetPriority(Guid configurationId, Guid userId, int id, bool isPriority);
    MigrationItemsSummaryModel GetSummaryInfo(Guid configurationId);
    IEnumerable<MigrationItem> GetByIds(Guid configurationId, List<int> ids);
    /// <summary>
    /// Returns MigrationItemRef values instead of full items for the listed ids.
    /// </summary>
    List<MigrationItemRef> GetRefsByIds(Guid configurationId, List<int> ids);
    ValidateMigrationItemsResult ValidateItems(Guid configurationId);
    bool AnyItemsHasSelectedDriveOption(Guid configurationId);
    IPagedEntry<MigrationItem> GetPaged(Guid configurationId, int pageNumber, int pageSize, string filter = null);
    void InsertMigrationItems(Guid configurationId, IEnumerable<MigrationItem> items, Guid userId);
    void UpdateMigrationItems(Guid configurationId, IEnumerable<MigrationItem> items, Guid userId);

    List<string> GetIdItemsByProjectId(Guid projectId);
    bool AnyItemsHasSelectedEmailOption(Guid configurationId);
    /// <summary>
    /// exportTypes, together with the mailScan and driveScan flags, selects what the domain scan
    /// summary covers.
    /// </summary>
    DomainScanItemsInfo GetItemsInfoForDomainScan(Guid configurationId, IEnumerable<int> exportTypes, bool mailScan, bool driveScan);
    /// <summary>
    /// Takes no configuration id, so it is not scoped to one configuration; it returns an int.
    /// </summary>
    int EncryptPlaintextPasswords();
}
