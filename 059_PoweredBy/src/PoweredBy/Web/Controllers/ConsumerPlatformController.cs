/*
 * Serves the consumer-platform export settings through the shared standard configuration
 * controller, one controller per consumer mail service. The generic base does the reading and
 * writing and is closed over each service's basic and advanced model types. Its only override is
 * Get. Get takes the base result and, when a model is present, overwrites SourcePlatformType with
 * a value derived from the migration platform in the current global configuration. The three
 * sealed-in subclasses for Gmail, Outlook and Yahoo only forward their dependencies. The user
 * manager and cache provider are kept in fields for the derived controllers.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.Common;
using System;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.Platforms;
using PoweredBy.Web.Helpers;
using mireza.Common;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.UsersExport;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// API to manage Consumer Export configuration
    /// </summary>
    public class ConsumerPlatformExportController<TModel, TAdvancedModel>: StandardConfigController<ConsumerPlatformExportModel, TModel, ConsumerPlatformExportAdvancedModel, TAdvancedModel> where TModel: class, new() where TAdvancedModel: class, new()
    {
        private readonly IUserManager _userManager;
        private readonly ICacheProvider _cacheProvider;

        public ConsumerPlatformExportController(ICommonWebDependencies dependencies, IUserManager userManager, ICacheProvider cacheProvider)
            : base(dependencies)
        {
           _userManager = userManager;
           _cacheProvider = cacheProvider;
        }

        /// <summary>
        /// - Gets the current ConsumerPlatform
        /// </summary>
        /// <returns></returns>
        public override ActionResult<ConsumerPlatformExportModel> Get()
        {
            // The base Get loads the stored export model, so this override only adjusts its
            // result.
            var advancedModel = base.Get();

            // If the base returned no model, the result is passed back untouched instead of
            // failing on a null Value.
            if (advancedModel.Value != null)
            {
                // The source platform is recomputed from the live configuration on every Get, so a
                // stored SourcePlatformType is never what the client sees.
                var migrationPlatform = _dependencies.ConfigurationProvider.Configuration.MigrationPlatform;
                advancedModel.Value.SourcePlatformType = PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(migrationPlatform);
            }
            return advancedModel;
        }
    }

    /// <summary>
    /// Closes the generic controller over the Gmail model pair; the Outlook and Yahoo controllers
    /// below follow the same pattern.
    /// </summary>
    public class ConsumerPlatformGmailExportController : ConsumerPlatformExportController<ConsumerGmailExport, ConsumerGmailExportAdvanced>
    {
        public ConsumerPlatformGmailExportController(ICommonWebDependencies dependencies, IUserManager userManager, ICacheProvider cacheProvider)
            : base(dependencies, userManager, cacheProvider) { }
    }

    public class ConsumerPlatformOutlookExportController : ConsumerPlatformExportController<ConsumerOutlookExport, ConsumerOutlookExportAdvanced>
    {
        public ConsumerPlatformOutlookExportController(ICommonWebDependencies dependencies, IUserManager userManager, ICacheProvider cacheProvider)
            : base(dependencies, userManager, cacheProvider) { }
    }

    public class ConsumerPlatformYahooExportController : ConsumerPlatformExportController<ConsumerYahooExport, ConsumerYahooExportAdvanced>
    {
        public ConsumerPlatformYahooExportController(ICommonWebDependencies dependencies, IUserManager userManager, ICacheProvider cacheProvider)
            : base(dependencies, userManager, cacheProvider) { }
    }
}
