/*
 * Coordinates how overall migrations are shared among secondary services: a migration is added,
 * its items are handed out one per GetNextToMigrateItem call and started on a chosen secondary,
 * and items can be restarted, stopped or re-run after failure. Migrations are held either as
 * to-process or as waiting-to-complete, each with a list and a count method, and running
 * migrations and active secondaries can be read. As IRestorable its state can be saved to and
 * restored from a string, and as IDisposable its owner must dispose it.
 */
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.MasterService
{
    public interface IMigrationSlavesManager:IRestorable, IDisposable
    {
        void AddNewMigration(StartMigrationData startMigrationData);
        List<string> GetWaitingToCompleteIdentificatorMigrations();
        List<string> GetMigrationIdentificatorsToProcess();
        List<RunningOverallMigrationInfo> GetRunningOverallMigrations();
        int CountMigrationToProcess();
        int CountWaitingToCompleteMigrations();
        NextItemToMigrate GetNextToMigrateItem(string overallMigrationId);
        bool HasItemsQueuedForMigration(string overallMigrationId);
        /// <summary>
        /// Takes the process repository as an argument rather than holding one, so the caller
        /// supplies it on each call.
        /// </summary>
        void CheckIsOverallMigrationShouldContinueProcessing(string overallMigrationId, IMigrationProcessRepository migrationProcessRepository);
        void RemoveStoppedMigrationFromSlave(string slaveId, string overallMigrationId);
        ProcessingMigrationInfo GetProcessingMigrationById(string overallMigrationId);
        /// <summary>
        /// Same signature as GetProcessingMigrationById, served from a cache.
        /// </summary>
        ProcessingMigrationInfo GetProcessingMigrationByIdCached(string overallMigrationId);
        int GetSimultaneousMigrationLimit(string overallMigrationId);
        int RunningMigrationCount { get; }
        void MoveMigrationToWaitingState(string overallMigrationId);
        bool IsMigrationInWaitingToCompleteState(string overallMigrationId);
        void CleanupFailedSlaves();
        void RemoveRequestedMigrationItem(string slaveId, ItemToMigrate item, bool resetSlaveErrors = false);
        bool IsMigrationStillRunning(string overallMigrationId);
        /// <summary>
        /// When the caller passes no reason, StopReason.User is used.
        /// </summary>
        void StopOverallMigration(string overallMigrationId, StopReason stopReason = StopReason.User);
        void OverallMigrationCompleted(string overallMigrationId);
        void SendOverallMigrationCompletedForEmptySecondaryServices(String overallMigrationId);
        string GetNextAvailableSecondaryId();
        int GetCurrentlyProcessedItems(string overallMigrationId);
        void StartMigrationForItem(ProcessingMigrationInfo processingMigrationInfo, string slaveId, NextItemToMigrate item);
        /// <summary>
        /// Like the check above, the statistics repository is passed in on each call.
        /// </summary>
        void CheckStateRequestedToMigrationItems(IStatisticMigrationRepository statisticMigrationRepository);
        void CatchedSlaveUnexpectedError(string slaveId);
        bool ReRunMigrationForFailureItem(ItemToMigrate item, bool errorSlave = false);
        List<ActiveSecondaryServiceData> GetActiveSlaves();
        SecondaryServiceStateResult GetSecondaryServiceState(string serviceId);
        void RestartMigrateItem(ItemToMigrate item);
        void BulkRestartMigrationItems(BulkRestartMigrationItems items);
        void StopMigrateItem(ItemToMigrate item);
        void UpdateAllMigrationStatusItems(Configuration configuration, MigrationState state, string status);
        bool IsItemAlreadyProcessingForSameProject(string itemId);

        void MigrationItemStateChangedEventFire(string migrationId, string id, ResultStatus status);
        string GetMigrationDiagnostics();
    }
}
