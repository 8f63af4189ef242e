namespace mireza.Migration.MigrationProcess.Interfaces
{
    using System;
    using System.Collections.Concurrent;
    using mireza.Migration.Core;
    using MelveVia.Grpc.Common.Models;
    using MelveVia.Grpc.Common.Models.Enums;

    /// <summary>
    ///     Interface for process thread controller.
    /// </summary>
    public interface IThreadController
    {
        #region Public Properties

        /// <summary>
        ///     Gets or sets the config location.
        /// </summary>
        string ConfigLocation { get; set; }

        /// <summary>
        ///     Sets the original config location.
        /// </summary>
        string OriginalConfigLocation { set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the system address book should be used.
        /// </summary>
        bool SystemAddressBook { get; set; }

        /// <summary>
        ///     Gets the currently processing users.
        /// </summary>
        ConcurrentDictionary<string, string> CurrentlyProcessingUsers { get; }

        /// <summary>
        ///     Gets the currently processing users' count.
        /// </summary>
        int CurrentlyProcessingUsersCount { get; }

        /// <summary>
        ///     Gets a value indicating whether is the migration process alive(running).
        /// </summary>
        bool IsAlive { get; }

        /// <summary>
        /// True when the migration has users to export.
        /// </summary>
        bool HasExportUsers { get; }

        /// <summary>
        ///     Processes the specified key.
        /// </summary>
        /// <param name="key">
        ///     The key.
        /// </param>
        void Process(string key);

        /// <summary>
        ///     Stops this instance.
        /// </summary>
        void Stop();

        /// <summary>
        ///     Stops the user.
        /// </summary>
        /// <param name="userId">
        ///     The identifier.
        /// </param>
        void StopUser(string userId);

        /// <summary>
        ///     Restarts the processing of user.
        /// </summary>
        /// <param name="userId">
        ///     The identifier.
        /// </param>
        /// <param name="skipId">
        ///     The skip identifier.
        /// </param>
        /// <param name="enableTrace">Enables the powershell trace.</param>
        void RestartUser(string userId, string skipId = null, bool enableTrace = false);
        
        /// <summary>
        /// Migration request is in progress.
        /// </summary>
        bool MigrationRequestInProgress { get; set; }

        /// <summary>
        /// Time the migration process has run so far.
        /// </summary>
        TimeSpan ElapsedTime { get; }
        /// <summary>
        /// Last known process state, held so it can be read without asking the service.
        /// </summary>
        MigrationProcessState CachedState { get; }

        /// <summary>
        /// Updates the status of all users.
        /// </summary>
        void UpdateAllUserStatus(string status, MigrationState state, string whenState = null);

        /// <summary>
        /// Current volume cap state of the migration.
        /// </summary>
        VolumeCapState VolumeState { get; }

        /// <summary>
        /// Why the migration stopped.
        /// </summary>
        StopReason StopReason { get; }
        #endregion
    }
}
