/*
 * Serves notification endpoints for the signed-in user: the client polling interval, a filtered
 * and cursor-based notification list, the data for the filter controls, and marking notifications
 * as viewed. Notifications come from the shared NotificationManager, while project and
 * configuration lists come from repositories in the data-access dependencies. Listing and marking
 * are scoped by the user id from the user context. Every action catches any exception, logs it,
 * records it through the audit manager and returns an error response with the generic server error
 * title and message keys.
 */
namespace PoweredBy.Web.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Http;
    using Domain.Interfaces;
    using NLog;
    using Web.Models.Notifications;
    using PoweredBy.Web.Utils;
    using Web.Helpers;
    using PoweredBy.Common.Notification;

    [Authorize]
    public class NotificationController : BaseApiController
    {
        private readonly IDataAccessDependencies _dataAccessDependencies;
        private static readonly Logger _logger = LogManager.GetLogger(nameof(NotificationController));

        public NotificationController(ICommonWebDependencies dependencies, IDataAccessDependencies dataAccessDependencies) : base(dependencies)
        {
            // A null data-access dependency is rejected at construction so the filter-data action
            // cannot fail later on a missing repository.
            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }
            _dataAccessDependencies = dataAccessDependencies;
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        public NotificationActionResult<int> GetPollingInterval()
        {
            try
            {
                // The period from a fresh NotificationConfiguration is scaled by 1000, so a period
                // of 5 is returned as 5000.
                return CreateSuccessResponse(new NotificationConfiguration().NotificationsIntervalPeriod*1000 /* the interval NotificationConfiguration sets */);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Dependencies.AuditManager.AuditError("Cannot retrieve polling interval", e);
                return CreateErrorResponse<int>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        public NotificationActionResult<GetNotificationsResult> GetNotifications(long notificationId = 0, Guid? projectId = null, Guid? configurationId = null, [FromUri]MetaType[] types = null, DateTime? from = null, DateTime? to = null, int startIndex = 0, int? maxCount = null)
        {
            try
            {
                _logger.Trace("Got call to controller.");
                var result = new GetNotificationsResult();
                var filter = new NotificationFilter
                {
                    UserId = Dependencies.UserContext.UserId,
                    ProjectId = projectId,
                    ConfigurationId = configurationId,
                    MetaTypes = types,
                    StartIndex = startIndex,
                    MaxCount = maxCount,
                };

                // Date bounds are set only when supplied and are converted to UTC first; a value
                // of unspecified kind is treated as local time by ToUniversalTime.
                if (from.HasValue)
                {
                    filter.DateFrom = from.Value.ToUniversalTime();
                }

                if (to.HasValue)
                {
                    filter.DateTo = to.Value.ToUniversalTime();
                }

                // The query is materialized once into a List so it can be counted, scanned twice
                // and filtered with FindAll.
                var notifications = Dependencies.NotificationManager.GetNotifications(filter).ToList();

                // The failed-user total sums Count over all fetched FailedUser entries, before the
                // cursor is applied; entries with counts 3 and 4 give 7.
                result.TotalFailedUsersCount = notifications.Where(e => e.MetaType == MetaType.FailedUser).Sum(e => e.Count);

                result.CurrentUserId = Dependencies.UserInfoProvider.CurrentUser.UserId;

                // The flag is computed only for the debug log line below.
                var hasCumulativeErrors = notifications.Where(e => e.MetaType == MetaType.FailedUser).Any();

                _logger.Debug($"Got notifications count: {notifications.Count}. Cumulative user errors: {hasCumulativeErrors}");

                // Entries after the cursor are grouped by configuration, groups are ordered by
                // their lowest id and entries within each group by id, then each is converted with
                // the localization provider; the final OrderBy on the model Id decides the order
                // that is returned.
                result.Notifications = notifications.FindAll(e => e.Id > notificationId)
                    .GroupBy(e => e.ConfigurationId)
                    .OrderBy(e => e.Min(l => l.Id))
                    .SelectMany(e => e.OrderBy(l => l.Id)).Select(e => NotificationConverter.ToNotificationModel(e, Dependencies.LocalizationProvider))
                    .OrderBy(e => e.Id).ToList();

                // The total is the number of entries after the cursor, not the count the manager
                // returned.
                result.TotalNotificationsCount = result.Notifications.Count;

                _logger.Debug($"Exported notifications: {result.TotalNotificationsCount}");

                var notificationResult = CreateSuccessResponse(result);
                return notificationResult;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Dependencies.AuditManager.AuditError("Cannot filtered get notifications", e);
                return CreateErrorResponse<GetNotificationsResult>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpGet]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        public NotificationActionResult<FilterData> GetFilterData()
        {
            try
            {
                var result = new FilterData();
                var userInfo = Dependencies.UserInfoProvider.CurrentUser;
                // Projects and configurations are limited to the current user's customer and
                // sorted by Domain and Name for display.
                result.Projects = _dataAccessDependencies.ProjectRepository.GetProjectsByCustomerId(userInfo.CustomerId).Select(e => new Models.Projects.ProjectModel {Id = e.Id, Domain = e.Domain}).OrderBy(e => e.Domain).ToList();
                result.Configurations = _dataAccessDependencies.ConfigurationRepository.GetConfigurationsByCustomer(userInfo.CustomerId).Select(e => new FilterData.ConfigInfo { Id = e.Id, Name = e.Name, ProjectId = e.ProjectId }).OrderBy(e => e.Name).ToList();
                // When the user has no notifications the minimum date falls back to today, and
                // .Date drops the time part in both cases.
                result.MinDate = (Dependencies.NotificationManager.GetNotificationMinDate(userInfo.UserId) ?? DateTime.Today).Date;
                var filterResult = CreateSuccessResponse(result);
                return filterResult;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Dependencies.AuditManager.AuditError("Cannot retrieve notifications filter data", e);
                return CreateErrorResponse<FilterData>(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }

        [HttpPost]
        [AuthorizeAction(AccessLevel.LocalOnly)]
        public NotificationActionResult SetAsViewed([FromBody]List<long> notifications)
        {
            try
            {
                Dependencies.NotificationManager.SetNotificationsAsViewed(Dependencies.UserContext.UserId, notifications);
                return CreateSuccessResponse();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                Dependencies.AuditManager.AuditError("Cannot set notifications as viewed", e);
                return CreateErrorResponse(ServerErrorTitleKey, ServerErrorMessageKey);
            }
        }
    }
}
