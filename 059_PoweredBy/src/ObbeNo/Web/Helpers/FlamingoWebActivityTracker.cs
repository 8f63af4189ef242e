/*
 * Records user activity (configuration setup steps, log in, log off and the outcome of importing
 * items from a file) and sends each event as a FlamingoActivityItem to the callback manager's
 * TrackUserActivityAsync, addressed to the configuration's import domain. Each public method first
 * calls CheckIsFlamingoVersion and then awaits a private tracker. That tracker yields, finds a
 * configuration, builds an item carrying the migration platform and a message, fills in a missing
 * user name from the user repository, and sends it. Exceptions inside the private trackers are
 * logged and not rethrown. Exceptions from the version check are outside those try blocks and
 * reach the caller.
 */
using NLog;
using PoweredBy.Common.User;
using PoweredBy.Domain;
using PoweredBy.Domain.Flamingo;
using PoweredBy.Domain.Interfaces;
using System;
using System.Threading.Tasks;
using mireza.Migration.Core;
using Resources = PoweredBy.Web.Helpers.FlamingoResources;

namespace PoweredBy.Web.Helpers
{
    public class FlamingoWebActivityTracker : IFlamingoWebActivityTracker
    {
        /// <summary>
        /// A static logger shared by all instances. Every failure in the private trackers ends
        /// here.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("FlamingoWebActivityTracker");

        private readonly IConfigurationProvider _configurationProvider;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private readonly IFlamingoCallbackManager _flamingoCallbackManager;

        /// <summary>
        /// Each dependency is checked for null before any field is set. The first null one throws
        /// ArgumentNullException carrying that parameter's name.
        /// </summary>
        public FlamingoWebActivityTracker(
            IConfigurationProvider configurationProvider,
            IUserInfoProvider userInfoProvider,
            IDataAccessDependencies dataAccessDependencies,
            IFlamingoCallbackManager flamingoCallbackManager
            )
        {
            if (configurationProvider == null)
            {
                throw new ArgumentNullException("configurationProvider");
            }
            if (userInfoProvider == null)
            {
                throw new ArgumentNullException("userInfoProvider");
            }
            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException("dataAccessDependencies");
            }
            if (flamingoCallbackManager == null)
            {
                throw new ArgumentNullException("flamingoCallbackManager");
            }

            _configurationProvider = configurationProvider;
            _userInfoProvider = userInfoProvider;
            _dataAccessDependencies = dataAccessDependencies;
            _flamingoCallbackManager = flamingoCallbackManager;
        }


        public async Task TrackConfigurationStep(ActivityType activityType)
        {
            // Called outside the private tracker's try block, so anything this throws propagates
            // to the caller instead of being logged.
            _flamingoCallbackManager.CheckIsFlamingoVersion();

            await TrackStep(activityType);
        }


        public async Task TrackLogOff(UserInfo userInfo)
        {
            _flamingoCallbackManager.CheckIsFlamingoVersion();

            await TrackLoginAction(userInfo, ActivityType.UserLogout, "Logged off");
        }


        public async Task TrackLogIn(UserInfo userInfo)
        {
            _flamingoCallbackManager.CheckIsFlamingoVersion();

            await TrackLoginAction(userInfo, ActivityType.UserLogin, "Logged In");
        }


        public async Task TrackImportItemsFromFile(UserInfo userInfo, MelveVia.Grpc.Common.Models.Status status)
        {
            _flamingoCallbackManager.CheckIsFlamingoVersion();

            await TrackActionBasedOnStatus(userInfo, status);
        }


        private async Task TrackStep(ActivityType activityType)
        {
            // Awaiting Task.Yield lets the caller get back an incomplete Task before the
            // synchronous configuration and repository lookups below run.
            await Task.Yield();
            try
            {
                string message = null;

                // Only the three configuration steps are supported. For example,
                // ConfigurationStep2 passes 2 to string.Format, so the resource text gets 2 in its
                // {0} placeholder. Any other type throws below, the catch block logs it, and
                // nothing is sent.
                switch (activityType)
                {
                    case ActivityType.ConfigurationStep1:
                        message = Resources.CommonMessages.flamingo_migration_setup_done_with_number;
                        message = string.Format(message, 1);
                        break;
                    case ActivityType.ConfigurationStep2:
                        message = Resources.CommonMessages.flamingo_migration_setup_done_with_number;
                        message = string.Format(message, 2);
                        break;
                    case ActivityType.ConfigurationStep3:
                        message = Resources.CommonMessages.flamingo_migration_setup_done_with_number;
                        message = string.Format(message, 3);
                        break;
                    default:
                        throw new InvalidOperationException(
                            string.Format(Resources.CommonMessages.flamingo_activity_type_is_not_supported,
                                activityType)
                        );
                }

                // The configuration here comes from the current user's ConfigurationId. The login
                // and import paths instead look it up by customer id.
                Configuration configuration = _configurationProvider.GetConfiguration(_userInfoProvider.ConfigurationId, false);

                FlamingoActivityItem activityItem = new FlamingoActivityItem(activityType, _userInfoProvider.CurrentUser)
                {
                    Platform = configuration.MigrationPlatform,
                    Message = message,
                };

                // Must run after the item is built, because it only fills User when the
                // constructor left it null or empty.
                SetUserName(activityItem);

                await _flamingoCallbackManager.TrackUserActivityAsync(configuration.ImportDomain, activityItem);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Setup Migration Step - Tracking Activity - Error");
            }
        }


        /// <summary>
        /// Looks the user up by the current user's id from _userInfoProvider, not by the UserInfo
        /// passed to the login or import methods. If the repository returns null, User stays empty
        /// and the item is still sent.
        /// </summary>
        private void SetUserName(FlamingoActivityItem activityItem)
        {
            if (string.IsNullOrEmpty(activityItem.User))
            {
                var user = this._dataAccessDependencies.UserRepository.GetUser(this._userInfoProvider.CurrentUser.UserId);
                if (user != null)
                {
                    activityItem.User = user.Login;
                }
            }
        }

        private async Task TrackLoginAction(UserInfo userInfo, ActivityType activityType, string message)
        {
            await Task.Yield();
            try
            {
                // Takes the first configuration for the customer. When there is none, an error is
                // logged and the method returns without sending anything.
                Configuration configuration = _flamingoCallbackManager.GetFirstConfigurationByCustomerId(userInfo.CustomerId);
                if (configuration == null)
                {
                    Logger.Error("Tracking Activity {0} - No configuration found for customer {1}", activityType.ToString(), userInfo.CustomerId);
                    return;
                }

                // The item is built from the supplied userInfo rather than the provider's current
                // user. Only the fallback name lookup in SetUserName uses the current user.
                FlamingoActivityItem activityItem = new FlamingoActivityItem(activityType, userInfo)
                {
                    Platform = configuration.MigrationPlatform,
                    Message = message,
                };

                SetUserName(activityItem);

                await _flamingoCallbackManager.TrackUserActivityAsync(configuration.ImportDomain, activityItem);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Tracking Activity Login - Error");
            }
        }


        private async Task TrackActionBasedOnStatus(UserInfo user, MelveVia.Grpc.Common.Models.Status status)
        {
            await Task.Yield();
            try
            {
                Configuration configuration = _flamingoCallbackManager.GetFirstConfigurationByCustomerId(user.CustomerId);

                // status.Success picks both values. For example, a failed status gives
                // MigrationFailed with status.Message placed into the error resource, while a
                // successful one gives MigrationCompleted with the fixed success message.
                ActivityType activityType = status.Success ? ActivityType.MigrationCompleted : ActivityType.MigrationFailed;
                string message = status.Success ? Resources.CommonMessages.flamingo_migration_done_successfully : string.Format(Resources.CommonMessages.flamingo_migration_done_with_error, status.Message);

                FlamingoActivityItem activityItem = new FlamingoActivityItem(activityType, user)
                {
                    Platform = configuration.MigrationPlatform,
                    Message = message,
                };

                SetUserName(activityItem);

                await _flamingoCallbackManager.TrackUserActivityAsync(configuration.ImportDomain, activityItem);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, the message formatting or the send is swallowed
                // here after logging, so the caller's await completes normally.
                Logger.Error(ex, "Tracking Activity Import Items From File - Error");
            }
        }
    }
}
