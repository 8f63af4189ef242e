/*
 * Declares the data-access contract for migration items that belong to a configuration identified
 * by a Guid, with int item ids. Most reads are by configuration id and return items, a summary,
 * validation results, email lists or a paged list. Writes take the configuration id plus a user
 * id. InsertItemsForConfiguration also accepts an IDbConnection and IDbTransaction, so a caller
 * can add items inside a transaction it already holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;

namespace PoweredBy.DataAccess.Repositories {
    public interface IMigrationItemRepository : IAuditRepository<MigrationItem, int> {
        IEnumerable<MigrationItem> GetByConfigurationId(Guid configurationId);
        MigrationItem GetById(int id);
        /// <summary>
        /// Only the items are required beyond the two ids: overwrite and
        /// skipUpdateConfigurationFields default to false, and migrateDrive defaults to true.
        /// Callers that omit these arguments get those values.
        /// </summary>
        void SetMigrationItemsForConfiguration(Guid configurationId, Guid userId, IEnumerable<MigrationItem> migrationItems, bool overwrite = false, bool skipUpdateConfigurationFields = false, bool migrateDrive = true);
        void InsertItemsForConfiguration(Guid configurationId, Guid userId, IEnumerable<MigrationItem> migrationItems, IDbConnection connection, IDbTransaction transaction);
        void ChangeMigrateFlag(Guid configurationId, Guid userId, IEnumerable<int> ids, bool migrate);
        void ChangeImportType(Guid configurationId, Guid userId, IEnumerable<int> ids, int importType, MigrationItemFlags flags);
        void ChangeSendEmailOnComplete(Guid configurationId, Guid userId, IEnumerable<int> ids, bool sendEmailOnComplete);
        /// <summary>
        /// Takes both a migrate flag and a migrateItemType string for the listed ids, so the two
        /// values are passed together in one call.
        /// </summary>
        void ChangeImportItemType(Guid configurationId, Guid userId, IEnumerable<int> ids, bool migrate, string migrateItemType);
        void DeleteMigrationItems(Guid configurationId, Guid userId, IEnumerable<int> ids);
        /// <summary>
        /// Overload with no id list, so only the configuration and user identify the target.
        /// </summary>
        void DeleteMigrationItems(Guid configurationId, Guid userId);
        void DeleteMigrationItemsNotType(Guid configurationId, Guid userId, int exportType);
        void SetPriority(Guid configurationId, Guid userId, int id, bool isPriority);
        MigrationItemsSummaryModel GetSummaryInfo(Guid configurationId);
        IEnumerable<MigrationItem> GetByIds(Guid configurationId, List<int> ids);
        ValidateMigrationItemsResult ValidateItems(Guid configurationId);
        bool AnyItemsHasSelectedDriveOption(Guid configurationId);
        List<ItemToSendEmailOnCompleteMigrationEntry> GetItemsToSendEmailOnCompleteMigration(Guid configurationId);
        /// <summary>
        /// pageNumber comes before pageSize here, and filter is optional and defaults to null.
        /// </summary>
        IPagedEntry<MigrationItem> GetPaged(Guid configurationId, int pageNumber, int pageSize, string filter = null);
        void InsertMigrationItems(Guid configurationId, IEnumerable<MigrationItem> items, Guid userId);
        void UpdateMigrationItems(Guid configurationId, IEnumerable<MigrationItem> items, Guid userId);
        List<string> GetIdItemsByProjectId(Guid projectId);
        bool AnyItemsHasSelectedEmailOption(Guid configurationId);
        DomainScanItemsInfo GetItemsInfoForDomainScan(Guid configurationId, IEnumerable<int> exportTypes, bool mailScan, bool driveScan);
    }
}
