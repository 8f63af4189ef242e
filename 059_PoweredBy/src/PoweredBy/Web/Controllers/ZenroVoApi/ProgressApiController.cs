/*
 * Exposes an authenticated POST endpoint that restarts, in one bulk call to the migration service,
 * the migration items of a configuration whose state is Warning or Failed among the requested
 * states. It checks that the configuration exists and narrows the requested states. It then looks
 * up the matching items through the statistics repository, requires the migration process to be
 * Running, and sends their user ids. Errors are logged and returned as RFC 7807 problem responses.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

using MelveVia.Grpc.Common.Models;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.ZenroVoApi.Attributes;
using PoweredBy.Web.Models.ZenroVoApi.Statistics;
using PoweredBy.Web.RFC7807;

namespace PoweredBy.Web.Controllers.ZenroVoApi {
	[RoutePrefix("api/v1/automation/progress")]
	[AuthAccessTokenApi()]
	[ApiControllerConfig()]
	[RFC7807ExceptionFilter("ProgressApi/ProgressApi_")]
	public class ProgressApiController : BaseApiController {
		public ProgressApiController(IApiDependencies apiDependencies) : base(apiDependencies) {
		}

		private static readonly Logger _logger = LogManager.GetLogger(nameof(ProgressApiController));

		[HttpPost()]
		[Route("bulkrestartmigrationitemsbystates")]
		public async Task BulkRestartMigrationItemsByStates(BulkRestartMigrationItemsByStatesApiRequestModel model) {
			try {
				// The same bad-request problem is used both when no usable state remains and when
				// the migration process is not running.
				var problemDetails = new RFC7807ProblemDetails(HttpStatusCode.BadRequest, type: null, string.Format(_dependencies.LocalizationProvider.Get("BulkOperationCannotBeApplied")));
				var configurationId = model.ConfigurationId;
				if (_dependencies.ConfigurationRepository.GetById(configurationId) == null)
					throw new RFC7807Exception(System.Net.HttpStatusCode.NotFound);

				// Only Warning and Failed pass; for example, [Completed, Failed] becomes [Failed],
				// while [Completed] alone leaves nothing and is rejected.
				var filteredStates = model.States.Where(_ => _ == mireza.Migration.Core.MigrationState.Warning || _ == mireza.Migration.Core.MigrationState.Failed).ToList();
				if (filteredStates == null || !filteredStates.Any())
					throw new RFC7807Exception(problemDetails);

				if (filteredStates != null && filteredStates.Any()) {
					// A page size of int.MaxValue with offset 0 fetches all matching items in a
					// single unsorted page.
					var usersInStatesResult = _dependencies.StatisticRepository.GetMigrationItemsStatistics(configurationId.ToString(), int.MaxValue, 0, string.Empty, SortDirection.None, states: filteredStates);
					var userInStates = usersInStatesResult.Items;
					// When no item matches, the method returns without contacting the migration
					// service.
					if (userInStates != null && userInStates.Any()) {
						var migrationProcessState = await _dependencies.MigrationService.GetMigrationProcessState(configurationId.ToString());
						if (migrationProcessState != MelveVia.Grpc.Common.Models.Enums.MigrationProcessState.Running) {
							throw new RFC7807Exception(problemDetails);
						}

						var bulkRestartMigrationItems = new MelveVia.Grpc.Common.Models.BulkRestartMigrationItems {
							MigrationProcessId = configurationId.ToString(),
							EnableTrace = model.EnableTrace,
							UserIds = userInStates.Select(_ => _.UserId).ToList()
						};

						await _dependencies.MigrationService.BulkRestartMigrationItems(bulkRestartMigrationItems);
					}
				}
			} catch (Exception exc) {
				_logger.Error(exc, "An exception was thrown in this API.", nameof(ProgressApiController));

				// RFC7807 exceptions thrown above keep their status (404 or 400), and any other
				// failure becomes a 500.
				if (exc is RFC7807Exception)
					throw;

				throw new RFC7807Exception(HttpStatusCode.InternalServerError);
			}
		}
	}
}
