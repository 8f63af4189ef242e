/*
 * Before migration, checks whether each user or room bound for a matching import platform exists
 * on the target, creates it when allowed, and records the outcome in per-item statistics.
 * CheckItemsState is the single entry point. It checks the configuration gates, clears the item's
 * PreMigrationStepFail flag, and dispatches by object type to a user, resource or unknown-type
 * path. The user and resource paths run in the same order: platform check, statistics lookup,
 * service availability, stop flag, existence check, optional creation, then a final status. A
 * failure on those paths sets PreMigrationStepFail so the item is excluded, and remote lookups and
 * creations pass one at a time through a lock held by this helper instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using PoweredBy.Domain.ConfigurationManagment;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    public class ItemStateCheckHelper
    {
        #region Fields

        // Names of the worker's command-line arguments (ProcessUtils writes each as /Name:"value"):
        // they are the WorkerOptions properties that the worker (043 Program) reads them into.
        public const string ImportNameParameterName = nameof(WorkerOptions.Name);
        public const string ParameterConfigPath = nameof(WorkerOptions.File);
        public const string ParameterLogDir = nameof(WorkerOptions.AssemblyName);
        public const string ParameterWindowsAuthentication = nameof(WorkerOptions.IsDesktop);
        public const string ParameterExceptionId = nameof(WorkerOptions.SkipId);
        public const string ParameterGal = nameof(WorkerOptions.ProcessSystemAddressBook);
        public const string ParameterRestart = nameof(WorkerOptions.IsRestarted);
        public const string ParameterEnableTrace = nameof(WorkerOptions.EnableTrace);
        public const string ParameterFailLogPath = nameof(WorkerOptions.FeatureFailureItemsRetryEnabled);
        // The worker program that ThreadController.GetExeParameter names as the process to start.
        public const string ParameterTraceMode = Controllers.ThreadController.StrMigrationWorker;

        /// <summary>
        /// Supplies the gates read on every call: CheckItemsOnly, CheckItemsExist,
        /// SystemAddressBook, Stopped, CreateUsers, CheckServicesEnabled and the configured import
        /// platform.
        /// </summary>
        private ItemStateCheckConfiguration configuration;
        private IItemStateCheckService service;
        private IItemStatisticsManager statisticsManager;

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(typeof(ItemStateCheckHelper).ToString());

        /// <summary>
        /// Instance-level lock taken around UserExists, CreateUser, ResourceExists and
        /// CreateResource; CheckServices and CheckCommonUserCheckStates are called outside it.
        /// </summary>
        private readonly object threadLocker = new object();

        #endregion

        public ItemStateCheckHelper(ItemStateCheckConfiguration configuration, IItemStateCheckService itemStateCheckService, IItemStatisticsManager statisticsManager = null)
        {
            this.configuration = configuration;
            this.service = itemStateCheckService;

            // When no manager is passed, statistics come from ItemStatisticsManager, which wraps
            // StatisticsManager.GetUserStatistics.
            this.statisticsManager = statisticsManager ?? new ItemStatisticsManager();
        }

        #region Methods

        /// <summary>
        /// Returns without touching the item when checks are disabled. Otherwise it first resets
        /// PreMigrationStepFail to false, so a flag left from an earlier call is cleared and only
        /// this call's branches can set it again.
        /// </summary>
        public void CheckItemsState(UserConfiguration item)
        {
            if (!this.ShouldCheckItems())
            {
                return;
            }

            item.PreMigrationStepFail = false;

            // Only User and Resource get existence checks; any other type goes to
            // CheckUnknownState, which at most writes a status and never sets
            // PreMigrationStepFail.
            switch (item.ObjectType)
            {
                case UserType.User:

                    this.CheckUserState(item);

                    break;
                case UserType.Resource:

                    this.CheckResourceState(item);

                    break;
                default:

                    this.CheckUnknownState(item);

                    break;
            }
        }

        /// <summary>
        /// True when the configured import platform is one of the given values; the user path
        /// accepts GoogleApps and iCloud, the resource path only GoogleApps.
        /// </summary>
        private bool CheckConfiguration_UserPlatform(MigrationPlatformImport[] importPlatforms)
        {
            return importPlatforms.Contains(this.configuration.MigrationPlatformImport);
        }

        private bool ShouldCheckItems()
        {
            // Example: CheckItemsExist true, CheckItemsOnly false and SystemAddressBook false give
            // true, so users are checked and may be created, but SyncState then writes no final
            // success status.
            return (this.configuration.CheckItemsOnly || this.configuration.CheckItemsExist) && !this.configuration.SystemAddressBook; // ignore service addressbook
        }

        #region User

        private bool CheckConfiguration_UserGoogle()
        {
            return this.CheckConfiguration_UserPlatform(new[] { MigrationPlatformImport.GoogleApps, MigrationPlatformImport.iCloud });
        }

        private void CheckUserState(UserConfiguration item)
        {
            if (!this.CheckConfiguration_UserGoogle())
            {
                //ignore - this test only taps into users that are going to be migrated to Google
                return;
            }

            _logger.Info("*** Validating user state: " + item.ImportName);

            // Statistics are fetched before the importer check so that a missing service can be
            // recorded against this item.
            IItemStatistics statistics = this.statisticsManager.GetItemStatistics(this.configuration.Configuration, item.ImportName);

            // Without an importer no lookup is possible, so the user is marked failed and excluded
            // rather than assumed present.
            if (!this.service.HasImporter)
            {
                this.SyncService(statistics, item);
                return;
            }

            // A stopped run returns with no status write, and PreMigrationStepFail stays false
            // from CheckItemsState.
            if (this.configuration.Stopped)
            {
                return;
            }

            try
            {
                bool createdUser = false;
                bool userExists = false;

                statistics.UpdateStatus("Checking if User Exists");

                string userEmail = GoogleAddressUtil.GetEmail(item, this.configuration.Configuration, Direction.Import);
                // Throws when the lookup reports Error; the catch below turns that into an
                // exclusion.
                userExists = this.CheckUserExists(userEmail, statistics);

                // create user
                if (!userExists)
                {
                    // Both flags take the creation result, so createdUser is true only when this
                    // call created the account. A Suspended, NonPrimary, BadDomain or Archived
                    // lookup also returns false from CheckUserExists, so those users reach this
                    // creation attempt as well.
                    userExists = createdUser = this.CreateUserIfDoesntExist(userEmail, statistics, item);
                }

                // Reached when the account is missing and CreateUsers is off; the item is excluded
                // with a failed status.
                if (!userExists)
                {
                    statistics.UpdateStatus("Exclude user - not created", MigrationState.Failed);
                    item.PreMigrationStepFail = true;
                    return;
                }

                // Writes a final status only in CheckItemsOnly mode.
                this.SyncState(statistics, item, createdUser);
            }
            catch (Exception ex)
            {
                this.HandleItemStateException(ex, item, statistics);
            }
        }

        private void SyncService(IItemStatistics statistics, UserConfiguration item)
        {
            statistics.UpdateStatus("Cannot check user exists - no service account", MigrationState.Failed);
            item.PreMigrationStepFail = true;
        }

        /// <summary>
        /// Maps the lookup to a bool. Only Exists gives true. The four special states are handed to
        /// CheckCommonUserCheckStates to be recorded and give false. Error writes a failed status
        /// and throws.
        /// </summary>
        private bool CheckUserExists(string userEmail, IItemStatistics statistics)
        {
            bool userExists = false;
            // Starts as Error; any state not named in the switch leaves
            // userExists false and is treated as missing.
            UserCheckState importState = UserCheckState.Error;

            lock (this.threadLocker)
            {
                // Only the remote lookup is held under the lock; the status handling below runs
                // unlocked.
                importState = this.service.UserExists(userEmail);
            }

            switch (importState)
            {
                case UserCheckState.Exists:
                    userExists = true;
                    break;
                case UserCheckState.Suspended:
                case UserCheckState.NonPrimary:
                case UserCheckState.BadDomain:
                case UserCheckState.Archived:
                    this.service.CheckCommonUserCheckStates(statistics, userEmail, importState);
                    break;
                case UserCheckState.Error:
                    statistics.UpdateStatus("Unable to verify target domain user", MigrationState.Failed);
                    // CheckUserState's catch overwrites this status with "User state checked -
                    // Error: ..." and excludes the user.
                    throw new Exception("Unable to verify target domain user");
            }

            return userExists;
        }

        /// <summary>
        /// When CreateUsers is on, creates the account from the item's given name, family name and
        /// password and returns true once CreateUser returns; the account is not looked up again.
        /// Exceptions from CreateUser propagate to CheckUserState's catch. With CreateUsers off, it
        /// returns false.
        /// </summary>
        private bool CreateUserIfDoesntExist(string userEmail, IItemStatistics statistics, UserConfiguration user)
        {
            bool userExists = false;

            if (configuration.CreateUsers)
            {
                lock (threadLocker)
                {
                    service.CreateUser(userEmail, user.GivenName, user.FamilyName, user.Password);
                }

                statistics.UpdateStatus("User state checked - User doesn't exist, created");

                userExists = true;
            }
            else
            {
                _logger.Debug($"skipping setting user state as User Creation is disabled item {user.ImportName} will not be migrated");
            }

            return userExists;
        }

        /// <summary>
        /// In CheckItemsExist-only mode nothing is written here, so the item keeps its last
        /// in-progress status, such as "Checking if User Exists" or the creation message.
        /// </summary>
        private void SyncState(IItemStatistics statistics, UserConfiguration item, bool createdUser)
        {
            if (configuration.CheckItemsOnly)
            {
                // The out lists are read only when CheckServices returns false. With
                // CheckServicesEnabled off, the check is skipped and the user is reported valid. A
                // failed service check writes Failed but does not set PreMigrationStepFail.
                // Example message: "User state checked - User Exists, Services not enabled: a;b,
                // exceptions: ".
                if (configuration.CheckServicesEnabled && !service.CheckServices(item, out List<string> serviceErrors, out List<string> serviceExceptions))
                {
                    statistics.UpdateStatus(
                        "User state checked - " +
                        (createdUser ? "Created User" : "User Exists") +
                        ", Services not enabled: " + string.Join(";", serviceErrors) +
                        ", exceptions: " + string.Join(";", serviceExceptions),
                        MigrationState.Failed);

                    return;
                }

                statistics.UpdateStatus(
                    string.Format(
                        "User state checked - {0} user subscribed to services, configuration valid",
                        (createdUser ? "Created" : "Existing")),
                    MigrationState.Success);
            }
        }

        /// <summary>
        /// Reports the inner exception's message when one exists, otherwise the outer message; only
        /// one level is unwrapped.
        /// </summary>
        private void HandleItemStateException(Exception ex, UserConfiguration item, IItemStatistics statistics)
        {
            string errorMessage = ex.Message;

            if (ex.InnerException != null)
            {
                errorMessage = ex.InnerException.Message;
            }

            // Exclude user from migration (fatal error)
            item.PreMigrationStepFail = true;

            // The exception itself is logged only at Trace level; the status carries just the
            // message.
            _logger.Trace(ex, "Exclude user - fail importing user");

            statistics.UpdateStatus("User state checked - Error: " + errorMessage, MigrationState.Failed);
        }

        #endregion

        #region Resource

        private bool CheckConfiguration_ResourceGoogle()
        {
            return this.CheckConfiguration_UserPlatform(new[] { MigrationPlatformImport.GoogleApps });
        }

        /// <summary>
        /// Follows the user path, with the room keyed by ImportName instead of an email. A lookup
        /// failure surfaces only as an exception, because ResourceExists returns a plain bool.
        /// Creation is gated on CreateUsers here rather than inside the creator.
        /// </summary>
        private void CheckResourceState(UserConfiguration item)
        {
            if (!this.CheckConfiguration_ResourceGoogle())
            {
                //ignore - this test only taps into users that are going to be migrated to Google
                return;
            }

            _logger.Info("*** Validating room state: " + item.ImportName);

            IItemStatistics statistics = this.statisticsManager.GetItemStatistics(this.configuration.Configuration, item.ImportName);

            if (!this.service.HasResourceCreator)
            {
                this.SyncServiceForRoom(statistics, item);
                return;
            }

            if (this.configuration.Stopped)
            {
                return;
            }

            try
            {
                statistics.UpdateStatus("Checking if Resource exists");

                bool resourceExists = this.CheckResourceExist(item);
                bool createdResource = false;

                // CreateUsers also governs room creation; with it off, a missing room goes
                // straight to exclusion.
                if (!resourceExists && this.configuration.CreateUsers)
                {
                    resourceExists = createdResource = this.CreateResourceIfNeeded(item, statistics);
                }

                if (!resourceExists)
                {
                    statistics.UpdateStatus("Exclude Room - not created", MigrationState.Failed);
                    item.PreMigrationStepFail = true;
                    return;
                }

                // In CheckItemsOnly mode the room gets the same success text as a user; otherwise
                // an in-progress "Resource Exists" status is written.
                if (this.configuration.CheckItemsOnly)
                {
                    statistics.UpdateStatus(
                        string.Format(
                            "User state checked - {0} user subscribed to services, configuration valid",
                            (createdResource ? "Created" : "Existing")),
                            MigrationState.Success);
                }
                else
                {
                    statistics.UpdateStatus("Resource Exists");
                }
            }
            catch (Exception ex)
            {
                this.HandleResourceException(ex, item, statistics);
            }
        }

        private void SyncServiceForRoom(IItemStatistics statistics, UserConfiguration item)
        {
            statistics.UpdateStatus("Cannot Check Resource exists - no service account", MigrationState.Failed);
            item.PreMigrationStepFail = true;
        }

        private bool CheckResourceExist(UserConfiguration item)
        { 
            lock (this.threadLocker)
            {
                return this.service.ResourceExists(item.ImportName);
            } 
        }

        /// <summary>
        /// Returns true once CreateResource returns; a throw goes to HandleResourceException
        /// instead.
        /// </summary>
        private bool CreateResourceIfNeeded(UserConfiguration item, IItemStatistics statistics)
        {
            lock (this.threadLocker)
            {
                this.service.CreateResource(item.ImportName, item.GivenName, item.FamilyName, item.Password);
            }

            statistics.UpdateStatus("Resource state checked - Resource doesnt exist, created");

            return true;
        }

        /// <summary>
        /// Same one-level unwrapping as the user handler, but the exception is not logged.
        /// </summary>
        private void HandleResourceException(Exception ex, UserConfiguration item, IItemStatistics statistics)
        {
            string errorMessage = ex.Message;

            if (ex.InnerException != null)
            {
                errorMessage = ex.InnerException.Message;
            }

            // Exclude room from migration (fatal error)
            item.PreMigrationStepFail = true;

            statistics.UpdateStatus("User state checked - Error: " + errorMessage, MigrationState.Failed);
        }

        #endregion

        #region UnknownType

        /// <summary>
        /// Writes a Success status naming the type only in CheckItemsOnly mode; in CheckItemsExist
        /// mode an unknown type is left untouched. The item is never excluded.
        /// </summary>
        private void CheckUnknownState(UserConfiguration item)
        {
            if (this.configuration.CheckItemsOnly)
            {
                IItemStatistics statistics = this.statisticsManager.GetItemStatistics(this.configuration.Configuration, item.ImportName);

                statistics.UpdateStatus("Unknown state " + item.ObjectType.ToString(), MigrationState.Success);
            }
        }

        #endregion

        #endregion
    }
}
