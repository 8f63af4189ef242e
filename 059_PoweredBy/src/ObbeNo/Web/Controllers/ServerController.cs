/*
 * Authorized API controller whose constructor rejects null arguments and keeps a localization
 * provider plus an ActivitySummary built from the data-access dependencies and the gRPC client
 * factory.
 */
using System;
using NLog;
using PoweredBy.Common;
using System.Web.Http;
using MelveVia.Grpc.Clients.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain;
using PoweredBy.Domain.Interfaces;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.Domain.Localization;
using PoweredBy.Localization;
using PoweredBy.Web.App;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class ServerController : ApiController
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(ServerController));
        private readonly ILocalizationProvider _localizationProvider;
        private readonly ActivitySummary _activitySummary;

        /// <summary>
        /// All three arguments are checked before anything is built, so a null never reaches the
        /// ActivitySummary constructor. The factory is handed on to ActivitySummary rather than
        /// stored here.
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
            _activitySummary = new ActivitySummary(dataAccessDependencies, grpcClientsFactory);
        }
    }
}
