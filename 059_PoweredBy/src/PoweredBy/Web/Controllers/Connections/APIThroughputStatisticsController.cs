/*
 * Serves a sorted, paged view of per-user API throughput state for one migration.
 * GetDetailsForUser loads the migration and its configuration. For migration-type configurations
 * it asks the throttling manager for the status of each user to migrate, maps every entry to a
 * view model with a localized tooltip, and pages the result. The throttling lookup holds a
 * per-migration lock taken with TryEnter, so a concurrent request for the same migration gets an
 * empty list instead of waiting. Errors are reported through the returned ActionResult's Message
 * and MessageCode rather than thrown.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using CsvHelper;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Localization;
using PoweredBy.Web.Common;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.Models.Common;
using PoweredBy.Web.Models.Connections;
using PoweredBy.Web.Models.Statistics;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace PoweredBy.Web.Controllers.Connections
{
    public partial class APIThroughputStatisticsController : BaseApiController
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ConnectionApiController));
        private readonly IUserManager _userManager;
        private readonly ICacheProvider _cacheProvider;
        private readonly IConfigControllerDependencies _configDependencies;
        private readonly IDataAccessDependencies _daDependecies;
        private readonly IConfigurationPreprocessor _configurationPreprocessor;

        private readonly IThrottlingNotificationManager _throttlingNotificationManager;

        public APIThroughputStatisticsController(    IUserManager userManager,
                                                IConfigControllerDependencies configControllerDependencies,
                                                IDataAccessDependencies dataAccessDependencies,
                                                ICacheProvider cacheProvider,
                                                IConfigurationPreprocessor configurationPreprocessor,
                                                IThrottlingNotificationManager throttlingNotificationManager) : base(configControllerDependencies.CommonDependencies)
        {
            // Each dependency is required; a null one throws ArgumentNullException during
            // construction.
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _cacheProvider = cacheProvider ?? throw new ArgumentNullException(nameof(cacheProvider));
            _configDependencies = configControllerDependencies ?? throw new ArgumentNullException(nameof(configControllerDependencies));
            _daDependecies = dataAccessDependencies ?? throw new ArgumentNullException(nameof(dataAccessDependencies));
            _configurationPreprocessor = configurationPreprocessor ?? throw new ArgumentNullException(nameof(configurationPreprocessor));
            _throttlingNotificationManager = throttlingNotificationManager ?? throw new ArgumentNullException(nameof(throttlingNotificationManager));
        }


        /// <summary>
        /// Gets the localization provider
        /// </summary>
        /// <returns>Returns the localization proivider</returns>
        private ILocalizationProvider GetLocalizationProvider()
        {
            return _configDependencies.CommonDependencies.LocalizationProvider;
        }

        /// <summary>
        /// Gets the list users whihin a migration, filtered through a search
        /// </summary>
        /// <param name="parameters">Parameters for a user search<see cref="UserApiThroughputSearchParams"/></param>
        /// <returns>Return an <see cref="ActionResult{T}"/> containing a <see cref="MigrationDetailsModel"/></returns>
        [HttpGet]
        [AuthorizeAction(AccessLevel.Helpdesk)]
        public async Task<ActionResult<MigrationDetailsModel>> GetDetailsForUser([FromUri]UserApiThroughputSearchParams parameters)
        {
            // Both lists start empty, so a non-migration configuration, or settings of another
            // type, still yields a result with no rows and ItemCount 0.
            List<UserAPIStatisticsModel> userList = new List<UserAPIStatisticsModel>();
            List<UserAPIStatisticsModel> paginatedUserList = new List<UserAPIStatisticsModel>();
            try
            {
                // The migration is loaded first because its ConfigurationId is the key for the
                // configuration. If GetMigration returns null, reading ConfigurationId throws, and
                // the catch block answers with InternalError.
                var migration = _daDependecies.MigrationManager.GetMigration(parameters.MigrationId);
                var configuration = _daDependecies.ConfigurationManager.GetConfiguration(migration.ConfigurationId);

                _logger.Trace("Getting configuration Settings");
                var settings = configuration.GetConfigurationSettings();

                // Only Migration configurations are handled; every other type falls to default and
                // returns the empty lists.
                switch (configuration.ConfigurationType)
                {
                    case ConfigurationType.Migration:
                        if (settings is MigrationConfigurationSettings migrationSettings)
                        {
                                //order by then paginate
                                userList = GetAPIStatisticsForUser(configuration, parameters.MigrationId, migrationSettings.UsersToMigrate.ToList()).ToList();
                                // Sorting and paging apply to the full list. ItemCount below is
                                // taken from userList, so it counts all users while
                                // APIThroughputStatistics carries only the requested page.
                                paginatedUserList = GetFilteredPaginatedList(userList, parameters.SortOrder, parameters.PageSize, parameters.PageIndex).ToList();

                                break;

                        }
                        break;
                    default:
                        break;
                }
                return new ActionResult<MigrationDetailsModel>() { Result = new MigrationDetailsModel()
                {
                    APIThroughputStatistics = (List<UserAPIStatisticsModel>)paginatedUserList.ToList(),
                    ItemCount = userList.Count()
                } };
            }
            catch (Exception e)
            {
                _logger.Error("Consolidated Exception caught in {source}, with the following message: {message}", nameof(MigrationApiController), e.Message);
                // The type comparison is exact, so only an APIException itself gets its own
                // message and error code. A subclass, like any other exception, is returned with
                // its raw message and WebMessageCode.InternalError.
                if (e.GetType() == typeof(APIException))
                {
                    APIException ex = (APIException)e;
                    return new ActionResult<MigrationDetailsModel>() { Message = ex.GetMessage(), MessageCode = ex.ErrorCode };
                }
                else
                {
                    return new ActionResult<MigrationDetailsModel>() { Message = e.Message, MessageCode = WebMessageCode.InternalError };
                }
            }
        }
        
        /// <summary>
        /// Gets the list of <see cref="UserAPIStatisticsModel"/> from the provider.
        /// </summary>
        /// <param name="config">The configuration.<see cref="Configuration"/></param>
        /// <param name="migrationId">The migration identifier.</param>
        /// <param name="usersToMigrate">List of users to migrate.</param>
        /// <returns>List of <see cref="UserAPIStatisticsModel"/>.</returns>
        private IEnumerable<UserAPIStatisticsModel> GetAPIStatisticsForUser(Configuration config, Guid migrationId, IEnumerable<string> usersToMigrate)
        {
            // One model is built per throttling entry, in the order the manager returned them. The
            // row count therefore equals the number of entries returned, not the number of users
            // to migrate.
            var users = new List<UserAPIStatisticsModel>();
            var userApiThrottlingStatisticList = GetAPIThrottlingsForUser(config, migrationId, usersToMigrate);

            foreach (var userApiThrottlingStatisticInfo in userApiThrottlingStatisticList)
            {
                var userStatisticsModel = new UserAPIStatisticsModel();

                userStatisticsModel.ImportState = userApiThrottlingStatisticInfo.ImportState;
                userStatisticsModel.ImportMessage = userApiThrottlingStatisticInfo.ImportStatus;
                userStatisticsModel.ExportState = userApiThrottlingStatisticInfo.ExportState;
                userStatisticsModel.ExportMessage = userApiThrottlingStatisticInfo.ExportStatus;

                userStatisticsModel.UserId = userApiThrottlingStatisticInfo.UserId;
                userStatisticsModel.UpdatedAt = userApiThrottlingStatisticInfo.CreatedAt;

                // This runs after both states are copied, because the tooltip is chosen from
                // ImportState and ExportState.
                SetApiThrottlingsToolTip(userStatisticsModel);

                users.Add(userStatisticsModel);
            }

            return users;
        }

        /// <summary>
        /// Sets the tool tip for API statictics based on import/export states.
        /// </summary>
        /// <param name="statisticsModel">The statistics model.<see cref="UserAPIStatisticsModel"/></param>
        private void SetApiThrottlingsToolTip(UserAPIStatisticsModel statisticsModel)
        {
            // Checks run from most to least specific. With Import Inactive and Export active, the
            // second branch applies, whose key names export active and import inactive. When
            // neither state is Inactive, no branch matches and TooltipText keeps whatever value
            // the model already had.
            var localizationProvider = GetLocalizationProvider();

            if (statisticsModel.ImportState == APIThroughputState.Inactive && statisticsModel.ExportState == APIThroughputState.Inactive)
            {
                statisticsModel.TooltipText = localizationProvider.Get("Web_APIStatistics_Info_Text_BothImportExportInactive");
            }
            else if (statisticsModel.ImportState == APIThroughputState.Inactive)
            {
                statisticsModel.TooltipText = localizationProvider.Get("Web_APIStatistics_Info_Text_ExportActiveImportInactive");
            }
            else if (statisticsModel.ExportState == APIThroughputState.Inactive)
            {
                statisticsModel.TooltipText = localizationProvider.Get("Web_APIStatistics_Info_Text_ImportActiveExportInactive");
            }
        }

        /// <summary>
        /// Gets the list of API throttlings information for users.
        /// </summary>
        /// <param name="config">The configuration.<see cref="Configuration"/></param>
        /// <param name="migrationId">The migration identifier.</param>
        /// <param name="usersToMigrate">List of users to migrate.</param>
        /// <returns>List of <see cref="APIThroughputStatisticsEntity"/>.</returns>

        private IEnumerable<APIThroughputStatisticsEntity>
            GetAPIThrottlingsForUser(Configuration config, Guid migrationId, IEnumerable<string> usersToMigrate)
        {
            // The default result is an empty list, returned unchanged when the lock for this
            // migration is already held.
            IEnumerable<APIThroughputStatisticsEntity> listApIthrottlingStatistics = new List<APIThroughputStatisticsEntity>();
            // string.Intern maps every equal id string to one shared instance. Concurrent requests
            // for the same migration therefore lock on the same object, while different migrations
            // do not block each other.
            string migrationLockKey = string.Intern(migrationId.ToString());
            bool lockTaken = false;
            // TryEnter with no timeout returns at once. If another request is reading this
            // migration's statistics, this one skips the query, and its caller shows zero users
            // with ItemCount 0.
            if (lockTaken = Monitor.TryEnter(migrationLockKey))
            {
                try
                {
                    // These values are written onto the configuration object loaded by the caller
                    // before it is handed to the throttling manager: the migration id as
                    // application name, the connection string from the base controller's
                    // connection factory, and UseHybridDb set to true.
                    config.ApplicationName = migrationId.ToString();
                    config.SqlConnectionString = _dependencies.ConnectionFactory.ConnectionString;
                    config.UseHybridDb = true;

                    listApIthrottlingStatistics = _throttlingNotificationManager.GetAPIThrottlingsStatusForUsers(config, usersToMigrate);
                }
                finally
                {
                    // Exit runs in finally so the per-migration lock is released even when the
                    // manager throws; that exception then reaches GetDetailsForUser's catch block.
                    if (lockTaken)
                        Monitor.Exit(migrationLockKey);
                }
            }

            return listApIthrottlingStatistics;
        }
    }
}
