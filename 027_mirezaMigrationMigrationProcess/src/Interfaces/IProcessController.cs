namespace mireza.Migration.MigrationProcess.Interfaces
{
    using System;
    using System.Collections.Generic;
    using MelveVia.Grpc.Common.Models;

    public interface IProcessController
    {
        /// <summary>
        /// preMigrationStepFail passes on the result of the user check or create step.
        /// </summary>
        void StartMigrateItem(string id, bool preMigrationStepFail);

        /// <summary>
        /// The secondary service's forms: the item's parallel migration type and failed-item retry mode
        /// come with it.
        /// </summary>
        void StartMigrateItem(string id, bool preMigrationStepFail, MelveVia.Grpc.Common.Models.Enums.ParallelMigrationType parallelMigrationType, bool retryFailedItemsMode);

        void StopMigrateItem(string id, MelveVia.Grpc.Common.Models.Enums.ParallelMigrationType parallelMigrationType);

        void RestartMigrateItem(string id, string slaveId, bool enableTrace, MelveVia.Grpc.Common.Models.Enums.ParallelMigrationType parallelMigrationType, bool retryFailedItemsMode);

        /// <summary>
        /// isShutdown tells a shutdown of the service apart from a plain stop of the migration.
        /// </summary>
        void StopAll(bool isShutdown);

        void StopMigrateItem(string id);

        /// <summary>
        ///     Restarts the migrate item.
        /// </summary>
        /// <param name="id">
        ///     The identifier.
        /// </param>
        /// <param name="slaveId">The id of the secondary service where the user was being processed.</param>
        /// <param name="enableTrace">Enables powershell trace.</param>
        void RestartMigrateItem(string id, string slaveId, bool enableTrace = false);

        /// <summary>
        /// Same count as CurrentlyProcessingItems.Count.
        /// </summary>
        int CurrentlyProcessingItemsCount { get; }
        List<SecondaryServiceProcessingItem> CurrentlyProcessingItems { get; }

        void Dispose(bool isShutdown);

        /// <summary>
        /// Ends the migration process of the given item.
        /// </summary>
        void KillMigrationProcess(string id);

        Guid CustomerId { get; set; }
        string ConfigurationName { get; set; }
        DateTime? MigrationStartDate { get; set; }
    }
}
