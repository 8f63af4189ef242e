/*
 * Runs the pre-migration state check for one migration item and records the outcome through an
 * item statistics handle. CheckItemsState gates on the configuration, clears the item's failure
 * flag and dispatches by object type to the mail, calendar resource or group path. The mail and
 * resource paths each get a statistics handle, require the matching Google component on the check
 * service and stop early when the run is stopped. They then test whether the target exists,
 * optionally create it, and write a final status. Calls that query or create accounts and
 * resources share one lock on the helper instance.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.MigrationProcess.CheckItemState
{
    /// <summary>
    /// A helper for checking the state of migration items - used when check item state is requested on a migration
    /// </summary>
    public class ItemStateCheckHelper
    {
        /// <summary>
        /// One logger is shared by all helper instances.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("ItemStateCheckHelper");
        private ItemStateCheckConfiguration _configuration;
        private IItemStateCheckService _itemStateCheckService;
        private IItemStatisticsManager _itemStatisticsManager;
        /// <summary>
        /// Only UserExists, CreateUser, ResourceExists and CreateResource are called under this
        /// lock; CheckServices, EnsureIMAP and CheckCommonUserCheckStates run without it.
        /// </summary>
        private readonly object _syncItemStateCheckId = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemStateCheckHelper"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="itemStateCheckService">The item state check service.</param>
        /// <param name="statisticsManager">The statistics manager.</param>
        public ItemStateCheckHelper(ItemStateCheckConfiguration configuration, IItemStateCheckService itemStateCheckService, IItemStatisticsManager statisticsManager = null)
        {
            this._configuration = configuration;
            this._itemStateCheckService = itemStateCheckService;
            // When no statistics manager is passed, the default ItemStatisticsManager is used.
            this._itemStatisticsManager = statisticsManager ?? new ItemStatisticsManager();
        }

        private bool Valid()
        {
            // Needs either check-only mode or the exists check, and never runs for the system
            // address book. For example, CheckItemsOnly=false, CheckItemsExist=true and
            // SystemAddressBook=false gives true; SystemAddressBook=true gives false whatever the
            // other flags are.
            return (this._configuration.CheckItemsOnly || this._configuration.CheckItemsExist) && !this._configuration.SystemAddressBook;
        }

        private bool IsMigrationPlatformImportSupported(MigrationPlatformImport[] migrationPlatformImport)
        {
            return migrationPlatformImport.Contains(this._configuration.MigrationPlatformImport);
        }

        private bool IsMailRelayActive()
        {
            // The mail check runs only when the import platform is Google or MailRelay.
            return IsMigrationPlatformImportSupported(new[] { MigrationPlatformImport.Google, MigrationPlatformImport.MailRelay });
        }

        #region user processing

        /// <summary>
        /// Checks the state of the items.
        /// </summary>
        /// <param name="item">The item.</param>
        public void CheckItemsState(UserConfiguration item)
        {
            // When the check is not enabled, PreMigrationStepFail is left untouched, so it keeps
            // whatever value it already had.
            if (!Valid())
            {
                return;
            }

            // Reset first so a value from an earlier call does not persist; the paths below set it
            // back to true only on failure.
            item.PreMigrationStepFail = false;

            switch (item.ObjectType)
            {
                case UserType.Mail:
                    this.ProcessMailItemStateCheck(item);
                    break;
                case UserType.CalendarResource:
                    this.ProcessResourceItemStateCheck(item);
                    break;
                // Every object type other than Mail and CalendarResource takes the group path.
                default:
                    this.ProcessGroupItemStateCheck(item);
                    break;
            }
        }

        private void ProcessMailItemStateCheck(UserConfiguration user)
        {
            // Returns without writing any status when the import platform does not support mail.
            if (!IsMailRelayActive())
            {
                return;
            }

            Log.Info("Checking for mail item state: " + user.ImportName);

            // The handle is fetched before the try block, so an exception here reaches the caller
            // instead of becoming a failed status.
            var statistics = this._itemStatisticsManager.GetItemStatistics(this._configuration.Configuration, user.ImportName);

            // A missing importer is recorded as failed before the Stopped check, so it is reported
            // even for a stopped run.
            if (!this._itemStateCheckService.HasImporter)
            {
                this.LogGoogleImporterNotExistantForMailMigration(statistics, user);
                return;
            }

            // When stopped, the method returns without writing a status and leaves the failure
            // flag false.
            if (this._configuration.Stopped)
            {
                return;
            }

            try
            {
                var importerState = false;
                var userCreated = false;
                statistics.UpdateStatus(GoogleSdkText.CheckingForCalendarResource);
                var userEmail = GoogleAddressUtil.GetEmail(user, this._configuration.Configuration, Direction.Import);
                // If the user exists, importerState is true and userCreated stays false. If not,
                // both take the result of CreateUserIfEnabled. With user creation on, a missing
                // user ends with both set to true.
                importerState = this.GetUserExistsState(userEmail, statistics);
                if (!importerState)
                {
                    importerState = userCreated = this.CreateUserIfEnabled(userEmail, statistics, user);
                }

                if (!importerState)
                {
                    // Reached only when the user neither exists nor was created.
                    statistics.UpdateStatus(ExceptionText.UserMissing, MigrationState.Failed);
                    user.PreMigrationStepFail = true;
                }
                else
                {
                    this.LogMailStateCheckResult(statistics, user, userCreated);
                }
            }
            catch (Exception ex)
            {
                // This also catches the exception thrown for UserCheckState.Error. That case
                // therefore writes a second Failed status, after the one written in
                // GetUserExistsState.
                this.LogStateCheckErrorMessage(ex, user, statistics);
            }
        }

        private void LogGoogleImporterNotExistantForMailMigration(IItemStatistics statistics, UserConfiguration user)
        {
            statistics.UpdateStatus("Google Importer not existant", MigrationState.Failed);
            user.PreMigrationStepFail = true;
        }

        /// <summary>
        /// Maps the service's check state to a bool: only Create yields true.
        /// PasswordResetRequired, UserLocked and UserSuspended are passed to the service's common
        /// state handling and yield false. Error writes a failed status and throws, and any other
        /// state yields false.
        /// </summary>
        private bool GetUserExistsState(string email, IItemStatistics statistics)
        {
            bool returnValue = false;
            UserCheckState state = UserCheckState.Abort;

            lock (this._syncItemStateCheckId)
            {
                state = this._itemStateCheckService.UserExists(email);
            }

            switch (state)
            {
                case UserCheckState.Create:
                    returnValue = true;
                    break;
                case UserCheckState.PasswordResetRequired:
                case UserCheckState.UserLocked:
                case UserCheckState.UserSuspended:
                    this._itemStateCheckService.CheckCommonUserCheckStates(statistics, email, state);
                    break;
                case UserCheckState.Error:
                    statistics.UpdateStatus(ExceptionText.UserMigrationAbort, MigrationState.Failed);
                    throw new Exception(ExceptionText.UserMigrationAbort);
            }

            return returnValue;
        }

        private bool CreateUserIfEnabled(string email, IItemStatistics statistics, UserConfiguration user)
        {
            // Returns true right after the create call without checking its result; an exception
            // from CreateUser goes to the caller's catch.
            if (this._configuration.CreateUsers)
            {
                lock (this._syncItemStateCheckId)
                {
                    this._itemStateCheckService.CreateUser(email, user.GivenName, user.FamilyName, user.Password);
                }

                statistics.UpdateStatus(ExceptionText.CreateUser);
                return true;
            }
            else
            {
                Log.Debug("User" + user.ImportName + "not existent; user creation not enabled");
                return false;
            }
        }

        /// <summary>
        /// In check-only mode this ends the item as Succeeded, or as Failed when the optional
        /// service check fails. Otherwise it prepares for migration and writes an informational
        /// status.
        /// </summary>
        private void LogMailStateCheckResult(IItemStatistics statistics, UserConfiguration user, bool userCreated)
        {
            if (this._configuration.CheckItemsOnly)
            {
                if (this._configuration.CheckServicesEnabled)
                {
                    List<string> serviceErrors, serviceExceptions;
                    // On failure, each list is joined with "; ", so errors ["a","b"] become "a;
                    // b". The early return keeps the success status from being written.
                    if (!this._itemStateCheckService.CheckServices(user, out serviceErrors, out serviceExceptions))
                    {
                        statistics.UpdateStatus("User" + (userCreated ? " created." : " already existent.") + ExceptionText.CheckServicesAccess + string.Join("; ", serviceErrors) + ExceptionText.CheckServicesException + string.Join("; ", serviceExceptions), MigrationState.Failed);
                        return;
                    }
                }

                statistics.UpdateStatus(string.Format(ExceptionText.CheckUserOnlyComplete, userCreated ? ExceptionText.Created : ExceptionText.Existent), MigrationState.Succeeded);
            }
            else
            {
                // IMAP is ensured on the export account only for a Google Cloud export using the
                // IMAP email API, and only for users whose mail is processed.
                if (this._configuration.MigrationPlatformExport == MigrationPlatformExport.GoogleCloud && user.ProcessMail && this._configuration.GoogleExportEmailApi == GoogleExportEmailApi.Imap)
                {
                    statistics.UpdateStatus(GoogleSdkText.EnsureIMAPEnabled);
                    this._itemStateCheckService.EnsureIMAP(user.ExportName);
                }

                // The one-argument overload is used here; with the default ItemStatistics it is
                // recorded as MigrationState.Information.
                statistics.UpdateStatus(ExceptionText.MigrationPreparationComplete);
            }
        }

        private void LogStateCheckErrorMessage(Exception ex, UserConfiguration user, IItemStatistics statistics)
        {
            // The inner exception's message replaces the outer one, but only one level down.
            var errorMessage = ex.Message;
            if (ex.InnerException != null)
            {
                errorMessage = ex.InnerException.Message;
            }

            user.PreMigrationStepFail = true;
            Log.Trace(ex, "Premigration check failed");
            statistics.UpdateStatus("Premigration failed: " + errorMessage, MigrationState.Failed);
        }

        #endregion user processing

        #region calendar resource processing

        private bool IsResourceImport()
        {
            // Resources are checked only when the import platform is Google.
            return IsMigrationPlatformImportSupported(new[] { MigrationPlatformImport.Google });
        }

        private void ProcessResourceItemStateCheck(UserConfiguration resource)
        {
            if (!IsResourceImport())
            {
                return;
            }

            Log.Info("Checking for resource item state: " + resource.ImportName);

            var statistics = this._itemStatisticsManager.GetItemStatistics(this._configuration.Configuration, resource.ImportName);

            // As with mail, a missing resource creator is reported before the Stopped check.
            if (!this._itemStateCheckService.HasResourceCreator)
            {
                this.LogGoogleResourceCreatorNotExistant(statistics, resource);
                return;
            }

            if (this._configuration.Stopped)
            {
                return;
            }

            try
            {
                statistics.UpdateStatus(ExceptionText.CheckingForCalendarResource);
                var resourceExists = this.GetResourceExistsState(resource);
                var created = false;
                // Unlike the mail path, CreateUsers is tested here, because
                // CreateResourceIfEnabled does not test it itself.
                if (!resourceExists && this._configuration.CreateUsers)
                {
                    resourceExists = created = this.CreateResourceIfEnabled(resource, statistics);
                }

                // A resource that is still missing after the optional creation fails the item.
                if (resourceExists == false)
                {
                    statistics.UpdateStatus(ExceptionText.CalendarResourceMissing, MigrationState.Failed);
                    resource.PreMigrationStepFail = true;
                }
                else if (this._configuration.CheckItemsOnly)
                {
                    statistics.UpdateStatus(string.Format(ExceptionText.CheckUserOnlyComplete, created ? ExceptionText.Created : ExceptionText.Existent), MigrationState.Succeeded);
                }
                else
                {
                    statistics.UpdateStatus(ExceptionText.MigrationPreparationComplete);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the existence check or from creation end here as a failed
                // status.
                this.LogResourceStateCheckErrorMessage(ex, resource, statistics);
            }
        }

        private void LogGoogleResourceCreatorNotExistant(IItemStatistics statistics, UserConfiguration resource)
        {
            statistics.UpdateStatus("Google Calendar resource creator not existant.", MigrationState.Failed);
            resource.PreMigrationStepFail = true;
        }

        private bool GetResourceExistsState(UserConfiguration resource)
        {
            lock (this._syncItemStateCheckId)
            {
                // Returning from inside the lock releases it.
                return this._itemStateCheckService.ResourceExists(resource.ImportName);
            }
        }

        private bool CreateResourceIfEnabled(UserConfiguration resource, IItemStatistics statistics)
        {
            lock (this._syncItemStateCheckId)
            {
                // Returns true unconditionally after the call; failures surface only as
                // exceptions.
                this._itemStateCheckService.CreateResource(resource.ImportName, resource.GivenName, resource.FamilyName, resource.Password);
            }

            statistics.UpdateStatus(ExceptionText.CreateCalendarResource);
            return true;
        }

        private void LogResourceStateCheckErrorMessage(Exception ex, UserConfiguration resource, IItemStatistics statistics)
        {
            // Same handling as the mail error path, except that nothing is logged here.
            var errorMessage = ex.Message;
            if (ex.InnerException != null)
            {
                errorMessage = ex.InnerException.Message;
            }

            resource.PreMigrationStepFail = true;
            statistics.UpdateStatus("Premigration failed: " + errorMessage, MigrationState.Failed);
        }

        #endregion calendar resource processing

        #region groups processing

        private void ProcessGroupItemStateCheck(UserConfiguration user)
        {
            // Groups and other types only get a status in check-only mode. Otherwise nothing is
            // recorded, and PreMigrationStepFail stays false from the reset.
            if (this._configuration.CheckItemsOnly)
            {
                var statistics = this._itemStatisticsManager.GetItemStatistics(this._configuration.Configuration, user.ImportName);
                // ObjectType.ToString() puts the enum member's name into the message.
                statistics.UpdateStatus("MigrationState Check for " + user.ObjectType.ToString(), MigrationState.Succeeded);
            }
        }

        #endregion
    }
}
