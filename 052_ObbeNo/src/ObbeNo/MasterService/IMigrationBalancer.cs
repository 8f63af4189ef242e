using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;
using PoweredBy.MigrationInterface.Grpc;

namespace PoweredBy.MasterService;

/// <summary>
/// Places migrations on secondary services and forwards item-level commands to them. Its state can
/// be saved and restored.
/// </summary>
public interface IMigrationBalancer : IRestorable
{
    int RunningMigrations { get; }

    void StartMigration(StartMigrationData migrationData);

    /// <summary>
    /// With no reason given, the stop is recorded as manual.
    /// </summary>
    void StopMigration(string migrationId, StopReason stopReason = StopReason.StopReasonManuallyStopped);
    /// <summary>
    /// Takes the overall limit as an argument instead of reading it from configuration.
    /// </summary>
    bool CanStartMigration(int maxOverallMigrations);

    /// <summary>
    /// Receives the service configuration before migrations are balanced.
    /// </summary>
    void Initialize(ServiceConfig serviceConfig);

    /// <summary>
    /// Resturn a list of all the active slaves with the statistics
    /// </summary>
    /// <returns>List of all the active slave IDs.</returns>
    List<ActiveSecondaryServiceData> GetActiveSlaves();

    /// <summary>
    /// Returns a state of a given secondary service.
    /// </summary>
    SecondaryServiceStateResult GetSecondaryServiceState(string serviceId);

	/// <summary>
	/// Send restart all fail / by load items request to secondary service
	/// </summary>
	void RestartMigrateItem(ItemToMigrate item);

    /// <summary>
    /// Send restart all fail / by load items request to secondary service in bulk
    /// </summary>
    void BulkRestartMigrationItems(BulkRestartMigrationItems items);


	/// <summary>
	/// Send stop migrate all items request to secondary service
	/// </summary>
	void StopMigrateItem(ItemToMigrate item);

	/// <summary>
	/// Get volume state info for specified migration
	/// </summary>
	VolumeCapState GetVolumeState(string migrationId);
}
