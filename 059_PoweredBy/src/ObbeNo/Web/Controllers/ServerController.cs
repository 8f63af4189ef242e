using System;
using NLog;
using ObbeNo.Common;
using System.Web.Http;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Communication;
using ObbeNo.Domain;
using ObbeNo.Domain.Interfaces;
using ObbeNo.DataAccess.Repositories;
using ObbeNo.Domain.Category;
using ObbeNo.Domain.Localization;
using ObbeNo.Domain.Model.Admin;
using ObbeNo.Domain.Monitoring;
using ObbeNo.Domain.ServerMonitoringSettings;
using ObbeNo.Localization;
using ObbeNo.Web.App;
using ObbeNo.Web.Communication;
using ObbeNo.Web.Extensions;

namespace ObbeNo.Web.Controllers
{
    [Authorize]
    public class ServerController : ApiController
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(ServerController));
        private readonly ILocalizationProvider _localizationProvider;
        private readonly ActivitySummary _activitySummary;

        /// <summary>
        /// All three arguments are required. The activity summary is built once per controller from
        /// the data access dependencies and the gRPC clients.
        /// </summary>
        public ServerController(
            ILocalizationProvider localizationProvider,
            IGrpcClientsFactory grpcClientsFactory,
            IDataAccessDependencies dataAccessDependencies
        )
        {
            if (grpcClientsFactory == null) throw new ArgumentNullException(nameof(grpcClientsFactory));
            if (localizationProvider == null) throw new ArgumentNullException(nameof(localizationProvider));
            if (dataAccessDependencies == null) throw new ArgumentNullException(nameof(dataAccessDependencies));
            _localizationProvider = localizationProvider;
            // The gRPC factory is not kept; only the activity summary holds on to it.
            _activitySummary = new ActivitySummary(dataAccessDependencies, grpcClientsFactory);
        }
    }
}
