/*
 * Reports the outcome of a connection test or a migration-item import as a user activity item sent
 * through the callback manager. Each public entry point checks its arguments, calls
 * CheckIsFlamingoVersion and then awaits a private worker. Each worker first yields, then picks a
 * success or failure activity type. Inside a try block it looks up the user and the platform
 * settings, builds a FlamingoActivityItem with a UTC timestamp and the request's session id, and
 * sends it to a domain. Exceptions raised inside those try blocks are logged and swallowed. The
 * argument and version checks run before the worker and are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.TestConnection;
using mireza.Migration.Core;
using mireza.Common;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Flamingo;
using PoweredBy.Domain.Interfaces;
using PoweredBy.MigrationService.Common.Flamingo;
using NLog;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain;

namespace PoweredBy.MigrationService.Common.Flamingo
{
    public class FlamingoToolsServiceActivityTracker : IFlamingoToolsServiceActivityTracker
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("FlamingoToolsServiceActivityTracker");

        private readonly IFlamingoCallbackManager _flamingoCallbackManager;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IUserRepository _userRepository;
        private readonly IConnectionConfigurationHelper _connectionHelper;
        private readonly IConnectionFactory _connectionFactory;

        /// <summary>
        /// Every dependency is required, so a null one throws ArgumentNullException at construction
        /// rather than on the first tracking call.
        /// </summary>
        public FlamingoToolsServiceActivityTracker(IFlamingoCallbackManager flamingoCallbackManager, IConfigurationRepository configurationRepository, IUserRepository userRepository, IConnectionConfigurationHelper connectionConfigurationHelper, IConnectionFactory connectionFactory)
        {
            _flamingoCallbackManager = flamingoCallbackManager ??
                                       throw new ArgumentNullException(nameof(flamingoCallbackManager));
            _configurationRepository = configurationRepository ??
                                       throw new ArgumentNullException(nameof(configurationRepository));
            _userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
            _connectionHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        }

        public async Task TrackTestConnectionCompleted(TestConnectionRequest testConnectionRequest,
            Dictionary<string, string> errors)
        {
            ThrowIf.Argument.IsNull(testConnectionRequest, nameof(testConnectionRequest));
            // An empty errors dictionary is reported as a success; any entry makes it a failure.
            ThrowIf.Argument.IsNull(errors, nameof(errors));
            _flamingoCallbackManager.CheckIsFlamingoVersion();

            await ExecuteTestConnectionCompletedTracking(testConnectionRequest, errors);
        }


        /// <summary>
        /// status is not null-checked here; its Success flag selects both the activity type and the
        /// message.
        /// </summary>
        public async Task TrackImportItemsCompleted(ImportMigrationItemsFromSourceRequest request, Status status)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            _flamingoCallbackManager.CheckIsFlamingoVersion();

            await ExecuteImportCompletedTracking(request, status);
        }

        /// <summary>
        /// Executes tracking for import items completion
        /// </summary>
        private async Task ExecuteImportCompletedTracking(ImportMigrationItemsFromSourceRequest request, Status status)
        {
            // Hands control back to the caller before the synchronous repository and configuration
            // lookups below run.
            await Task.Yield();
            // Chosen outside the try block so the catch can name the activity type in its log
            // message.
            var activityType = status.Success ? ActivityType.GetItemsSuccess : ActivityType.GetItemsFailure;
            
            try
            {
                var message = status.Success
                    ? "Migration items imported successfully"
                    : $"Error on importing migration items: {status.Message}";

                var user = _userRepository.GetUser(request.UserId);
                var configuration = _configurationRepository.GetById(request.ConfigurationId);
                // The platform and the import domain both come from the stored configuration for
                // request.ConfigurationId, deserialized for the request's application name.
                var configFromDatabase = ConfigurationUtils.DeserializeConfiguration(configuration.Configuration, request.ApplicationName, false);

                // Timestamps use UTC with a 24-hour clock, so 2:05:09 PM UTC is written with the
                // time part 14:05:09. The import event identifies the user by UserName, while the
                // test-connection event uses Email.
                var activityItem = new FlamingoActivityItem
                {
                    ActivityType = activityType,
                    ActivityTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    Platform = configFromDatabase.MigrationPlatform,
                    Message = message,
                    User = user.UserName,
                    SessionToken = request.SessionId.ToString(),
                };

                // Sent to the import domain of the stored configuration, not to the hosted domain
                // used for connection tests.
                await _flamingoCallbackManager.TrackUserActivityAsync(configFromDatabase.ImportDomain, activityItem);
            }
            catch (Exception ex)
            {
                // Swallowed, so the returned task still completes normally for the caller.
                Logger.Error(ex, $"Error on tracking {activityType.ToString()}");
            }
        }

        /// <summary>
        /// Executes tracking for test connection completion
        /// </summary>
        private async Task ExecuteTestConnectionCompletedTracking(TestConnectionRequest testConnectionRequest, Dictionary<string, string> errors)
        {
            await Task.Yield();
            // Any entry in errors marks a failure; a null or empty dictionary counts as a success.
            var activityType = errors != null && errors.Count > 0 ? ActivityType.ConnectionTestFailure : ActivityType.ConnectionTestSuccess;
            
            try
            {
                var user = _userRepository.GetUser(testConnectionRequest.UserId);
                // Platform details come from the platform connection and customer ids rather than
                // from a stored migration configuration.
                var configuration = _connectionHelper.PrepareConnectionToTest(testConnectionRequest.PlatformConnectionId, testConnectionRequest.CustomerId);
                // For errors {Host: unreachable, Port: closed}, the message reads "<TestType> ||
                // Error on test connection: Host:unreachable,Port:closed", with pairs in the
                // dictionary's enumeration order.
                var message = errors != null && errors.Count > 0
                    ? $"{testConnectionRequest.TestType} || Error on test connection: {string.Join(",", errors.Select(kvp => $"{kvp.Key}:{kvp.Value}"))}"
                    : $"{testConnectionRequest.TestType} || Connection test completed successfully";

                // The target domain is read from global settings built on the connection factory's
                // connection string and provider, after Load and CheckSchema have run.
                var globalSettings = new GlobalSettings(_connectionFactory.ConnectionString,
                    _connectionFactory.DatabaseProvider);
                globalSettings.Load();
                globalSettings.CheckSchema();
                
                var activityItem = new FlamingoActivityItem
                {
                    ActivityType = activityType,
                    ActivityTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    Platform = configuration.MigrationPlatform,
                    Message = message,
                    User = user.Email,
                    SessionToken = testConnectionRequest.SessionId.ToString(),
                };

                await _flamingoCallbackManager.TrackUserActivityAsync(globalSettings.HostedDomain, activityItem);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error on tracking {activityType.ToString()}");
            }
        }
    }
}
