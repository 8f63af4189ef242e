/*
 * Builds Web API controllers for a chosen source or destination platform from two lookup tables of
 * factory delegates. Each call looks up the platform, invokes its delegate to construct a new
 * controller from the supplied dependencies, then attaches the calling controller's
 * HttpConfiguration to it through With. CreateController also calls ValidateConfiguration and
 * returns the result as an ApiController, while GetController skips that call and returns the
 * IConfiguration<object> view. A platform with no entry in the table makes the dictionary indexer
 * throw KeyNotFoundException.
 */
using Autofac;

using PoweredBy.Domain.Platforms;
using PoweredBy.Web.Common;
using PoweredBy.Web.Controllers;

using System.Collections.Generic;
using System.Web.Http;

internal static class ApiControllerExtensions
{
    /// <summary>
    /// Source platform table; each delegate constructs a fresh controller per call, so no instance
    /// is shared between calls. Most entries receive only CommonDependencies, Box receives the
    /// whole dependency object, and Exchange and Office both map to OfficeExportController.
    /// </summary>
    private static readonly Dictionary<SourcePlatform, System.Func<IConfigControllerDependencies, IConfiguration<object>>> SourceConfigFactory =
        new Dictionary<SourcePlatform, System.Func<IConfigControllerDependencies, IConfiguration<object>>>
        {
            { SourcePlatform.ExchangeNew, e => new ExchangeExportNewController(e.CommonDependencies) },
            { SourcePlatform.GoogleApps, e => new GoogleAppsExportController(e.CommonDependencies) },
            { SourcePlatform.Exchange, e => new OfficeExportController(e.CommonDependencies) },
            { SourcePlatform.Scalix, e => new ScalixExportController(e.CommonDependencies) },
            { SourcePlatform.Zimbra, e => new ZimbraExportController(e.CommonDependencies) },
            { SourcePlatform.Imap, e => new ImapExportController(e.CommonDependencies) },
            { SourcePlatform.FileSystem, e => new FileSystemExportController(e.CommonDependencies) },
            { SourcePlatform.Dropbox, e => new DropBoxExportController(e.CommonDependencies) },
            { SourcePlatform.Box, e => new BoxExportController(e) },
            { SourcePlatform.Pst, e => new PstArchiveExportController(e.CommonDependencies) },
            { SourcePlatform.MailArchive, e => new MailArchiveExportController(e.CommonDependencies) },
            { SourcePlatform.Office, e => new OfficeExportController(e.CommonDependencies) },
            { SourcePlatform.SharePoint, e => new SharePointExportController(e.CommonDependencies) },
            { SourcePlatform.HostedExchange, e => new HostedExchangeExportController(e.CommonDependencies) },
            { SourcePlatform.OracleCommunications, e => new OracleCommunicationsExportController(e.CommonDependencies) },
            { SourcePlatform.GoogleVault, e => new GoogleVaultExportController(e.CommonDependencies) },
            { SourcePlatform.AzureStorage, e => new AzureStorageExportController(e.CommonDependencies) },
            { SourcePlatform.GoogleCloudStorage, e => new GoogleCloudStorageExportController(e.CommonDependencies) },
            { SourcePlatform.GoogleTakeout, e => new GoogleTakeoutExportController(e.CommonDependencies) },
            { SourcePlatform.AmazonStorage, e => new AmazonStorageExportController(e.CommonDependencies) }
        };

    /// <summary>
    /// Destination platform table built the same way; both Office365OnlineArchive and Office
    /// produce OfficeImportController and pass it the whole dependency object rather than
    /// CommonDependencies.
    /// </summary>
    private static readonly Dictionary<DestinationPlatform, System.Func<IConfigControllerDependencies, IConfiguration<object>>> DestinationConfigFactory =
        new Dictionary<DestinationPlatform, System.Func<IConfigControllerDependencies, IConfiguration<object>>>
        {
            { DestinationPlatform.Exchange, e => new ExchangeImportController(e.CommonDependencies) },
            { DestinationPlatform.GoogleApps, e => new GoogleAppsImportController(e.CommonDependencies) },
            { DestinationPlatform.Office365OnlineArchive, e => new OfficeImportController(e) },
            { DestinationPlatform.Office, e => new OfficeImportController(e) },
            { DestinationPlatform.GoogleVault, e => new GoogleVaultImportController(e.CommonDependencies) },
            { DestinationPlatform.AzureStorage, e => new AzureStorageImportController(e.CommonDependencies) },
            { DestinationPlatform.GoogleCloudStorage, e => new GoogleCloudStorageImportController(e.CommonDependencies) },
            { DestinationPlatform.AmazonStorage, e => new AmazonStorageImportController(e.CommonDependencies) }
        };

    public static ApiController CreateController(this ApiController controller, SourcePlatform sourceName, IConfigControllerDependencies dependencies)
    {
        // The configuration is attached before ValidateConfiguration runs, so it is already in
        // place for that call; an unknown sourceName throws KeyNotFoundException here.
        var destinationController = SourceConfigFactory[sourceName](dependencies).With(controller.Configuration);
        destinationController.ValidateConfiguration();
        // This cast cannot fail once With has returned, because With already cast the same object
        // to ApiController; a factory product of any other type throws InvalidCastException inside
        // With.
        return (ApiController)destinationController;
    }

    public static ApiController CreateController(this ApiController controller, DestinationPlatform destinationName, IConfigControllerDependencies dependencies)
    {
        var destinationController = DestinationConfigFactory[destinationName](dependencies).With(controller.Configuration);
        destinationController.ValidateConfiguration();
        return (ApiController)destinationController;
    }

    public static IConfiguration<object> GetController(this ApiController controller, SourcePlatform sourceName, IConfigControllerDependencies dependencies)
    {
        // Same construction as CreateController but without calling ValidateConfiguration,
        // returning the configured instance through its interface.
        var sourceController = SourceConfigFactory[sourceName](dependencies).With(controller.Configuration);
        return sourceController;
    }

    public static IConfiguration<object> GetController(this ApiController controller, DestinationPlatform destinationName, IConfigControllerDependencies dependencies)
    {
        var destinationController = DestinationConfigFactory[destinationName](dependencies).With(controller.Configuration);
        return destinationController;
    }

    /// <summary>
    /// Copies the caller's HttpConfiguration onto the new controller and returns the same instance
    /// so the call can be chained; the cast requires every factory product to derive from
    /// ApiController.
    /// </summary>
    private static IConfiguration<object> With(this IConfiguration<object> controller, HttpConfiguration config)
    {
        ((ApiController)controller).Configuration = config;
        return controller;
    }
}
