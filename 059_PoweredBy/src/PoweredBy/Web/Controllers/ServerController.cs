/*
 * Two controllers share this file. SummaryController keeps a fixed set of source platforms that
 * support an environment scan and works out scan options for the current configuration. It maps
 * the platform to a report type, fetches the stored scan report for that configuration and type,
 * and returns the options saved with it as JSON, or full-scan summary defaults when none are
 * stored. TemplateController serves HTML fragments: each action puts the requested view name into
 * a fixed folder path and returns that Razor file as a partial view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using PoweredBy.Common.Models.EnvironmentScan;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Platforms;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Web.Common;
using NLog;
using ActionResult = System.Web.Mvc.ActionResult;
using Controller = System.Web.Mvc.Controller;

namespace PoweredBy.Web.Controllers
{
    [Authorize, ConfigurationExists(false)]
    public class SummaryController : BaseConfigApiController
    {
        private readonly PoweredBy.Domain.UsersExport.IUserManager _userManager;
        private readonly PoweredBy.Web.Common.IConfigControllerDependencies _dependencies;
        private readonly PoweredBy.DataAccess.Repositories.Interfaces.IMigrationSchedulingRepository _migrationSchedulingRepository;
        private readonly PoweredBy.DataAccess.Repositories.Interfaces.IEnvironmentScanRepository _environmentScanRepository;

        /// <summary>
        /// The base class receives dependencies.CommonDependencies, and the rest is kept in fields.
        /// userManager, migrationSchedulingRepository and environmentScanRepository are checked for
        /// null and throw ArgumentNullException naming the parameter.
        /// </summary>
        public SummaryController(PoweredBy.Web.Common.IConfigControllerDependencies dependencies, PoweredBy.Domain.UsersExport.IUserManager userManager,
            PoweredBy.DataAccess.Repositories.Interfaces.IMigrationSchedulingRepository migrationSchedulingRepository, PoweredBy.DataAccess.Repositories.Interfaces.IEnvironmentScanRepository environmentScanRepository) : base(dependencies.CommonDependencies)
        {
            this._userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this._dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            this._migrationSchedulingRepository = migrationSchedulingRepository ?? throw new ArgumentNullException(nameof(migrationSchedulingRepository));
            this._environmentScanRepository = environmentScanRepository ?? throw new ArgumentNullException(nameof(environmentScanRepository));
        }

        /// <summary>
        /// Static, so every controller instance across all requests writes through one logger named
        /// after the class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(SummaryController));

        /// <summary>
        /// Static and never added to here, so every request checks against the same seven entries.
        /// </summary>
        private static readonly List<PoweredBy.Domain.Platforms.SourcePlatform> _supportedPlatforms = new List<PoweredBy.Domain.Platforms.SourcePlatform>
        {
            // the scan platforms under the domain's names (G_SUITE, GROUP_WISE/NOVELL_GROUP_WISE,
            // NOTES_DOMINO, OFFICE_365_REST/O_365_ADMIN, ON_PREMISES_EXCHANGE_2003, ORACLE_..., ZIMBRA);
            // TRUSTWAVE_EMAIL and DYNAMODB are no source platform of the domain
            PoweredBy.Domain.Platforms.SourcePlatform.GoogleApps,
            PoweredBy.Domain.Platforms.SourcePlatform.GroupWise,
            PoweredBy.Domain.Platforms.SourcePlatform.Lotus,
            PoweredBy.Domain.Platforms.SourcePlatform.Office,
            PoweredBy.Domain.Platforms.SourcePlatform.Exchange,
            PoweredBy.Domain.Platforms.SourcePlatform.OracleCommunications,
            PoweredBy.Domain.Platforms.SourcePlatform.Zimbra
        };

        /// <summary>
        /// Static, so callers can ask without a controller instance. It returns true only for the
        /// seven listed platforms: Zimbra gives true, and any other SourcePlatform value gives
        /// false.
        /// </summary>
        public static bool
            CheckIsEnvironmentScanAvailable(
                PoweredBy.Domain.Platforms.SourcePlatform sourcePlatform) =>
            _supportedPlatforms.Contains(sourcePlatform);

        private MelveVia.Grpc.Common.Models.BaseScanEnvironmentOptions GetBaseScanEnvironmentOptions(
            PoweredBy.Domain.Platforms.SourcePlatform sourcePlatform)
        {
            // This fallback is returned when no report is stored for the configuration or its
            // Options text is null or empty. It asks for an environment summary over a full scan.
            var defaultOptions = new MelveVia.Grpc.Common.Models.BaseScanEnvironmentOptions
            {
                ScanType = MelveVia.Grpc.Common.Models.Enums.EnvironmentScanType.EnvironmentSummary,
                ScanSourceOption = MelveVia.Grpc.Common.Models.Enums.ScanSourceOption.FullScan
            };

            // Chooses the report type the scan is stored under. Lotus looks up NOTES and Exchange
            // looks up ON_PREMISES_EXCHANGE_2003. Any platform not named falls to G_SUITE, so it
            // would read the G_SUITE report's options.
            var reportType = sourcePlatform switch
            {
                PoweredBy.Domain.Platforms.SourcePlatform.Office
                    => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.Office_365,
                PoweredBy.Domain.Platforms.SourcePlatform.GoogleApps
                    => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.G_SUITE,
                PoweredBy.Domain.Platforms.SourcePlatform.Exchange
                    => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.ON_PREMISES_EXCHANGE_2003,
                 PoweredBy.Domain.Platforms.SourcePlatform.GroupWise
                    => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.GROUP_WISE,
                 PoweredBy.Domain.Platforms.SourcePlatform.Zimbra
                    => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.ZIMBRA,
                 PoweredBy.Domain.Platforms.SourcePlatform.Lotus
                    => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.NOTES,
                 PoweredBy.Domain.Platforms.SourcePlatform.OracleCommunications
                    => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.ORACLE,
                _ => MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.G_SUITE,
            };

            // The configuration comes from the signed-in user, so the lookup is always scoped to
            // the caller's own configuration.
            var configurationId = this.Dependencies.UserInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId;
            PoweredBy.Common.Models.EnvironmentScan.EnvironmentScanEntry scanEntry = _environmentScanRepository.GetScanReport(configurationId, reportType);
            if (scanEntry != null && !string.IsNullOrEmpty(scanEntry.Options))
            {
                // Options holds the options as JSON. A malformed string makes DeserializeObject
                // throw, and this method does not catch it.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<MelveVia.Grpc.Common.Models.BaseScanEnvironmentOptions>(scanEntry.Options);
            }

            return defaultOptions;
        }
    }

    /// <summary>
    /// Uses the MVC AuthorizeAttribute, matching this controller's MVC base class and view results.
    /// </summary>
    [System.Web.Mvc.Authorize]
    public class TemplateController : Controller
    {
        private readonly PoweredBy.Localization.ILocalizationProvider _localizationProvider;
        public TemplateController(PoweredBy.Localization.ILocalizationProvider localizationProvider)
        {
            this._localizationProvider = localizationProvider;
        }

        /// <summary>
        /// Every action below follows this pattern: the request's view name becomes the file name
        /// under a fixed Views subfolder. For example, Index("Header") renders
        /// ~/Views/Templates/Header.cshtml, and a name with no matching file fails when the view is
        /// located.
        /// </summary>
        public ActionResult Index(string viewname)
        {
            return PartialView(string.Format("~/Views/Templates/{0}.cshtml", viewname));
        }

        public ActionResult Control(string viewname)
        {
            return PartialView(string.Format("~/Views/Templates/Controls/{0}.cshtml", viewname));
        }

        public ActionResult Dialog(string viewname)
        {
            return PartialView(string.Format("~/Views/Dialogs/{0}.cshtml", viewname));
        }

        public ActionResult Wizzard(string viewName)
        {
            return PartialView(string.Format("~/Views/Wizzards/{0}.cshtml", viewName));
        }

        public ActionResult Admin(string viewName)
        {
            return PartialView(string.Format("~/Views/Admin/{0}.cshtml", viewName));
        }

        // Migration Readiness Template
        public ActionResult MigrationReadiness(string viewName)
        {
            return PartialView(string.Format("~/Views/MigrationReadiness/{0}.cshtml", viewName));
        }

        // Office CoExistence Template
        public ActionResult OfficeCoExistence(string viewName)
        {
            // Built by concatenation rather than string.Format, but it yields the same
            // ~/Views/OfficeCoExistence/{name}.cshtml form.
            return PartialView("~/Views/OfficeCoExistence/" + viewName + ".cshtml");
        }

        // Users Template
        public ActionResult UserList(string viewName)
        {
            return PartialView(string.Format("~/Views/Users/{0}.cshtml", viewName));
        }

        public ActionResult Components(string viewName)
        {
            return PartialView(string.Format("~/Views/Components/{0}.cshtml", viewName));
        }

        // Connection Templates
        public ActionResult ConnectionWizzard(string viewName)
        {
            // All five Connection actions resolve to ~/Views/Connections, so they differ only in
            // route name, and any of them can render any view in that folder.
            return PartialView(string.Format("~/Views/Connections/{0}.cshtml", viewName));
        }
        public ActionResult ConnectionWizzardDetails(string viewName)
        {
            return PartialView(string.Format("~/Views/Connections/{0}.cshtml", viewName));
        }
        public ActionResult ConnectionProjectBatches(string viewName)
        {
            return PartialView(string.Format("~/Views/Connections/{0}.cshtml", viewName));
        }
        public ActionResult ConnectionProjectBatchWizard(string viewName)
        {
            return PartialView(string.Format("~/Views/Connections/{0}.cshtml", viewName));
        }
        public ActionResult ConnectionProjectBatchBulkImport(string viewName)
        {
            return PartialView(string.Format("~/Views/Connections/{0}.cshtml", viewName));
        }
    }
}
