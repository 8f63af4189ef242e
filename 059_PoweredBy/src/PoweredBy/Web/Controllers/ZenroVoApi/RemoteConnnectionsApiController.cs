/*
 * Serves one GET endpoint that asks the migration service client for its connected servers and
 * reshapes each server into a display row. The constructor takes the client from the injected
 * dependencies. Errors are logged and rethrown, so the class-level RFC 7807 filter still handles
 * them.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using NLog;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.ZenroVoApi.Attributes;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models;
using PoweredBy.Web.RFC7807;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.ModelBinding;

namespace PoweredBy.Web.Controllers.ZenroVoApi
{
	[RoutePrefix("api/v1/automation/remoteconnections")]
	[AuthAccessTokenApi]
	[ApiControllerConfig]
	[RFC7807ExceptionFilter("RemoteConnectionsApi/RemoteConnectionsApi_")]
	public class RemoteConnnectionsApiController : BaseApiController
	{
		private readonly IPrimaryMigrationServiceClient _migrationService;
		public RemoteConnnectionsApiController(IApiDependencies apiDependencies) : base(apiDependencies)
		{
			_migrationService = apiDependencies.MigrationService;
		}

		private static readonly Logger _logger = LogManager.GetLogger(nameof(RemoteConnnectionsApiController));


		/// <summary>
		/// Retrieve all remote connections
		/// </summary>
		/// <response code="200">OK</response>
		[Route("")]
		[HttpGet]
		public async Task<RemoteConnectionsDataTableModel> ListRemoteConnections()
		{
			try
			{
				var data = await _migrationService.GetConnectedServers();

				// MachineName keeps only the text after the last '@', or the whole name if there
				// is none. Uptime is UtcNow minus StartTime: 1 day 2:03:04 formats as "1days 02h
				// 03m 04s", and anything under a day drops the day part.
				var connections = data
					.Select(x => new RemoteConnectionModel
					{
						MachineName = x.MachineName.Split('@').Last(),
						LastMigrationStartTimeUtc = x.LastMigrationStartTimeUtc.ToLocalTime(),
						NumberOfRunningTasks = x.RunningMigrationsCount,
						Status = x.Status,
						Version = x.Version,
						PendingOperation = x.PendingOperation,
						Uptime = (DateTime.UtcNow - x.StartTime) is var upTime && upTime.Days > 0
							? upTime.ToString(@"d\d\a\y\s\ hh\h\ mm\m\ ss\s")
							: upTime.ToString(@"hh\h\ mm\m\ ss\s")
						}).ToList();

				// Both totals equal the item count because no filtering or paging is applied.
				var remoteConnections = connections.Count;
				return new RemoteConnectionsDataTableModel
				{
					TotalDisplayRecords = remoteConnections,
					TotalRecords = remoteConnections,
					Items = connections
				};
			}
			catch (Exception e)
			{
				_logger.Error(e);
				// A bare throw keeps the original stack trace.
				throw;
			}
		}

	}
}
