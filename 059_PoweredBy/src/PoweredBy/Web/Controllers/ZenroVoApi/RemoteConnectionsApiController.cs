/*
 * Serves a read-only list of the secondary servers currently connected to the migration service.
 * ListRemoteConnections awaits the server list from the client taken out of the shared
 * dependencies, maps each entry with MapToModel, and wraps the result in a table model.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using PoweredBy.Web.ZenroVoApi;
using PoweredBy.Web.ZenroVoApi.Attributes;
using PoweredBy.Web.Models;
using PoweredBy.Web.RFC7807;

namespace PoweredBy.Web.Controllers.ZenroVoApi
{
    /// <summary>
    /// Remote connections api
    /// </summary>
    [RoutePrefix("api/v1/automation/remoteconnections")]
    [AuthAccessTokenApi]
    [ApiControllerConfig]
    [RFC7807ExceptionFilter("RemoteConnectionsApi/RemoteConnectionsApi_")]
    public class RemoteConnectionsApiController : BaseApiController
    {
        private static readonly Logger _logger = LogManager.GetLogger("RemoteConnectionsApi/RemoteConnectionsApiController/");
        private readonly IPrimaryMigrationServiceClient _migrationService;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="apiDependencies"></param>
        public RemoteConnectionsApiController(IApiDependencies apiDependencies) : base(apiDependencies)
        {
            _migrationService = apiDependencies.MigrationService;
        }

        /// <summary>
        /// Retrieve all active slave servers
        /// </summary>
        /// <returns></returns>
        [Route]
        [HttpGet]
        public async Task<RemoteConnectionsDataTableModel> ListRemoteConnections()
        {
            try
            {
                var activeSlaveList = await _migrationService.GetConnectedServers();
                var lst = activeSlaveList.Select(MapToModel).ToList();

                // Nothing is filtered or paged, so the total and displayed record counts are both
                // the full number of mapped servers.
                var taskCount = lst.Count;

                var model = new RemoteConnectionsDataTableModel()
                {
                    TotalDisplayRecords = taskCount,
                    TotalRecords = taskCount,
                    Items = lst
                };

                return model;
            }
            catch (Exception e)
            {
                // The error is logged here and then rethrown with its original stack trace.
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Uptime is measured against DateTime.UtcNow, so StartTime has to be UTC for it to be
        /// right. The machine name keeps only the text after the last '@', so "svc@host01" becomes
        /// "host01", and a name without '@' is kept whole.
        /// </summary>
        internal static RemoteConnectionModel MapToModel(ActiveSecondaryServiceData item)
        {
            var uptime = DateTime.UtcNow - item.StartTime;

            // Uptime shows days only when at least one whole day has passed: 1 day 2 h 3 min 4 s
            // gives "1.02:03:04", while 2 h 3 min 4 s gives "02:03:04". The last migration start
            // is converted from UTC to the server's local time.
            return new RemoteConnectionModel
            {
                MachineName = item.MachineName.Split('@').Last(),
                LastMigrationStartTimeUtc = item.LastMigrationStartTimeUtc.ToLocalTime(),
                NumberOfRunningTasks = item.RunningMigrationsCount,
                Status = item.Status,
                Version = item.Version,
                PendingOperation = item.PendingOperation,
                Uptime = uptime.Days > 0 ? uptime.ToString(@"d\.hh\:mm\:ss") : uptime.ToString(@"hh\:mm\:ss"),
            };

        }
    }
}
