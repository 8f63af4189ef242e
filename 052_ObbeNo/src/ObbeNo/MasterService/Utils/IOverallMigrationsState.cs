/*
 * Holds overall migration state keyed by migration id: setters mark a migration as queueing,
 * preparing, running, erroring, stopping, stopped or completed, and attach a notification id,
 * configuration name, customer and start data. Readers return full state info synchronously or
 * asynchronously, just the process state, or a map of running migrations by id. As IRestorable,
 * the whole state can be saved and restored as a string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;

namespace PoweredBy.MasterService.Utils
{
    public interface IOverallMigrationsState : IRestorable
    {
        void SetAsQueueing(string migrationId);
        void SetAsPreparingDate(string migrationId);
        void SetAsRunning(string migrationId, string source, string destination, DateTime startTime);
        /// <summary>
        /// When no reason is given, StopReason.None is recorded with the error.
        /// </summary>
        void SetAsError(string migrationId, string errorMessage, StopReason stopReason = StopReason.None);
        void SetAsStopping(string migrationId);
        void SetAsStopped(string migrationId);
        void SetAsCompleted(string migrationId);
        void SetInProgressNotification(string migrationId, long notificationId);
        void SetConfigurationName(string migrationId, string configurationName);
        void SetCustomerId(string migrationId, Guid customerId);

        MigrationStateInfo GetStateInfo(string migrationId);

        Task<MigrationStateInfo> GetStateInfoAsync(string migrationId);
        
        MigrationProcessState GetState(string migrationId);

        Dictionary<string,MigrationProcessState> GetRunningMigrations();
        void SetStartMigrationData(StartMigrationData migrationData);
    }
}
