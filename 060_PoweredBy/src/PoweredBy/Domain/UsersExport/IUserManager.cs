/*
 * Manages the users and items migrated under a configuration. Items can be read from or imported
 * from a file at a location, exported or sampled to a stream, and listed, added, updated or
 * deleted. Other methods change items' migrate flags, import type and priority by id, and
 * summarise or validate a configuration's items. Where configurationId is optional it defaults to
 * null.
 */
using System.Collections.Generic;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.Domain.UsersExport
{
    public interface IUserManager
    {
        List<MigrationItem> GetFromFile(string location);

        void ImportFromFile(Guid configurationId, string location);

        void ImportFromFile(Guid configurationId, string location, UserType userType);

        Stream ExportToFile();

        Stream ExportToFile(Configuration configuration, Guid configurationId);

        Stream ExportSample();

        List<UserConfiguration> GetAll(Guid? configurationId = null);

        void Add(UserConfiguration user, Guid? configurationId = null);

        void Update(UserConfiguration user, Guid? configurationId = null);

        void Update(MigrationItem migrationItem);

        void MigratePropertyChange(List<int> ids, bool migrate);

        void MigrateItemPropertyChange(Guid configurationId, List<int> ids, bool migrate, string migrateItemType);

        void MigrationTypeChange(Guid configurationId, List<int> ids, UserType importType, MigrationItemFlags flags);

        void SetPriority(Guid configurationId, int id, bool isPriority);

        void Delete(Guid configurationId, List<int> ids);

        List<MigrationItem> GetConfigurationMigrationItems(Guid? configurationId = null);

        UsersSummary GetSummaryInfo(Guid configurationId);

        ValidateMigrationItemsResult ValidateMigrationItems(Guid configurationId);
    }
    /// <summary>
    /// The four password outcomes have implicit values 0 to 3, so Provided, not None, is the
    /// default.
    /// </summary>
    public enum PasswordOutcome
    {
        Provided,
        Kept,
        Generated,
        None
    }
}
