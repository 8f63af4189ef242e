/*
 * Main store for configurations, keyed by Guid. It covers lookups by project, customer and
 * connection, and inserts and updates with plain and transaction-bound overloads. It also holds
 * tag and column-preference settings, paging, changes since a date, and copying items into new
 * batch configurations, which returns the new configuration's id.
 */
using System.Data;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Models.Paged;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IConfigurationRepository
{
    /// <summary>
    /// Domain environment scan configurations are left out unless includeDomainEnvScanConfigs is
    /// true.
    /// </summary>
    IEnumerable<ConfigurationEntry> GetConfigurationsByProjectId(Guid projectId, bool includeDomainEnvScanConfigs = false);
    IEnumerable<ConfigurationEntry> GetConfigurationsByCustomer(Guid customerId);
    int GetConfigurationsCountByCustomer(Guid customerId);
    string GetProjectLicenseKey(Guid configurationId);
    ConfigurationEntry UpdateConfigurationData(Guid configurationId, string configuration, Guid userId);
    ConfigurationEntry GetById(Guid id);
    IEnumerable<ConfigurationEntry> GetAll();
    void Delete(Guid id);
    void DeleteParentConfigurationWithAllRelatedData(Guid id, int deleteConfigurationType);
    void UpdateConnectionsIds(Guid id, int sourceConnectionId, int destinationConnectionId);
    void Insert(ConfigurationEntry entity, Guid userId);
    /// <summary>
    /// Overloads that take a connection and transaction let the caller group this write with
    /// others, in a transaction the caller commits or rolls back.
    /// </summary>
    void Insert(ConfigurationEntry entity, Guid userId, IDbConnection connection, IDbTransaction transaction);
    void Update(ConfigurationEntry entity, Guid userId);
    /// <summary>
    /// Same transaction-bound pattern as the Insert overload above.
    /// </summary>
    void Update(ConfigurationEntry entity, Guid userId, IDbConnection connection, IDbTransaction transaction);
    bool Exists(Guid configurationId);
    List<HierarchyConfigurationEntry> GetHierarchyConfigurations(Guid projectId);
    List<ExtendedConfigurationEntry> GetParentConfigurationWithChilds(Guid configurationId);
    /// <summary>
    /// Returns the Guid of the configuration it creates. ids selects migration items of the source
    /// configuration, and name, type and tags describe the new one.
    /// </summary>
    Guid CopyMigrationItemsToNewBatchConfiguration(Guid configurationId, List<int> ids, string name, int batchConfigurationType, Guid userId, string tags);
    /// <summary>
    /// copyImportItems chooses whether the source's import items are copied too. The new
    /// configuration's Guid is returned.
    /// </summary>
    Guid CopyBatchConfiguration(Guid configurationId, string name, bool copyImportItems, string tags, Guid userId);
    IEnumerable<ChangedConfigurationEntry> GetConfigurationChangedFrom(DateTime changedSinceDate);
    IPagedEntry<ConfigurationEntry> GetPaged(int pageNumber, int pageSize);
    string GetParentConfigurationName(Guid configurationId);
    ProjectConnectionBatchWizardEntry GetProjectConnectionBatchWizardEntry(Guid configurationId);
    void UpdateStatus(Guid id, string status);

    /// <summary>
    /// Returns the tag strings of one project's configurations, scoped to its source connection.
    /// </summary>
    IEnumerable<string> GetAllExistingProjectConfigurationTags(Guid projectId, int sourceConnectionId);
    void UpdateConfigurationTags(Guid id, string tags);
    string GetConfigurationTags(Guid id);
    /// <summary>
    /// Column preferences travel as a single int; this sets the value and GetBatchColumnPreferences
    /// reads it back.
    /// </summary>
    void UpdateBatchColumnPreferences(Guid id, int batchColumnPreferencesIntRepresenation);
    int GetBatchColumnPreferences(Guid configurationId);
    ConfigShortInfoEntry GetShortInfo(Guid configurationId);
    /// <summary>
    /// Returns an existing domain scan configuration's id, or the id of one built from entity;
    /// unlike GetDomainScanConfigurationId, it always yields a Guid.
    /// </summary>
    Guid GetOrCreateDomainScanConfig(ConfigurationEntry entity, Guid userId);
    /// <summary>
    /// The result is nullable, so callers must handle a project and source connection pair that has
    /// no domain scan configuration.
    /// </summary>
    Guid? GetDomainScanConfigurationId(Guid projectId, int sourceConnectionId);
    IEnumerable<ConnectionConfigInfoEntry> GetConfigsByConnectionId(int connectionId, PlatformConnectionType connectionType);
    void MarkConfigurationAsUpgraded(Guid configurationId);
    bool CheckIfConfigurationNameExistsForProject(Guid projectId, string configurationName);
}
