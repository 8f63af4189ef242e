/*
 * Adds the domain's object mappers to a Microsoft dependency-injection container, each as a
 * singleton under the closed generic IMappingService<TSource, TDestination> for its pair of types.
 * RegisterDomainMapping registers only these typed mappers. RegisterMigrationServiceMapping also
 * registers the IMappingRegistry and the non-generic IMappingService implementations and then
 * calls RegisterDomainMapping, so a host should use only one of the two entry points, or every
 * mapper is registered twice. Both methods return the collection they were given, so calls can be
 * chained.
 */
using mireza.Common.Mappers;
using Microsoft.Extensions.DependencyInjection;
using PoweredBy.Common.Mappers;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.Mappers;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Models.Statistics;
using mireza.Migration.Report.EnvironmentScan;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.TotalStats;

namespace PoweredBy.Domain
{
  public static class RegisterMappersExtension
  {
    /// <summary>
    /// With singleton lifetime, one mapper instance per container serves every consumer for the
    /// container's whole lifetime, so mappers must not keep per-call state. Registrations are keyed
    /// by the full closed generic type, so one source type can appear several times as long as the
    /// destination differs.
    /// </summary>
    public static IServiceCollection RegisterDomainMapping(this IServiceCollection services)
    {
      services.AddSingleton<IMappingService<UserStatistics, UserStatisticData>, UserStatisticsToUserStatisticDataMapper>();
      // The core TotalStatistics type is the source of two separate services: this one maps to
      // TotalStatisticsData, and a later one maps to TotalStatisticEntry.
      services.AddSingleton<IMappingService<mireza.Migration.Core.TotalStatistics, TotalStatisticsData>, TotalStatisticsToTotalStatisticsDataMapper>();
      services.AddSingleton<IMappingService<ItemResult, MigrationResultData>, ItemResultToMigrationResultDataMapper>();
      // UserConfiguration and MigrationItem are mapped in each direction by a separate mapper, so
      // a field added on either side must be handled in both mappers for a round trip to keep it.
      services.AddSingleton<IMappingService<UserConfiguration, MigrationItem>, UserConfigurationToMigrationItemMapper>();
      services.AddSingleton<IMappingService<MigrationItem, UserConfiguration>, MigrationItemToUserConfigurationMapper>();
      services.AddSingleton<IMappingService<INotification, NotificationEntry>, INotificationToNotificationEntryMapper>();
      // TotalStatisticEntry and TotalStatisticsData likewise have one mapper per direction.
      services.AddSingleton<IMappingService<TotalStatisticEntry, TotalStatisticsData>, TotalStatisticEntryToTotalStatisticsDataMapper>();
      services.AddSingleton<IMappingService<TotalStatisticsData, TotalStatisticEntry>, TotalStatisticsDataToTotalStatisticEntryMapper>();
      services.AddSingleton<IMappingService<mireza.Migration.Core.TotalStatistics, TotalStatisticEntry>, TotalStatisticsToTotalStatisticEntryMapper>();
      // The Google Drive, generic file, Dropbox and SharePoint scan report types all map to
      // EnvironmentScanFileScanPortalData. Each pair is a distinct service type, so a consumer
      // gets the mapper matching the source type it requests, and mail scan statistics map to
      // their own portal type.
      services.AddSingleton<IMappingService<GoogleDriveReportAnalysisData, EnvironmentScanFileScanPortalData>, GoogleDriveReportAnalysisDataToEnvironmentScanFileScanPortalDataMapper>();
      services.AddSingleton<IMappingService<FileReportDataBase, EnvironmentScanFileScanPortalData>, FileReportDataBaseToEnvironmentScanFileScanPortalDataMapper>();
      services.AddSingleton<IMappingService<DropboxReportAnalysisData, EnvironmentScanFileScanPortalData>, DropboxReportAnalysisDataToEnvironmentScanFileScanPortalDataMapper>();
      services.AddSingleton<IMappingService<SharePointReportAnalysisDatabase, EnvironmentScanFileScanPortalData>, SharePointReportAnalysisDatabaseToEnvironmentScanFileScanPortalDataMapper>();
      services.AddSingleton<IMappingService<EmailStats, EnvironmentScanMailScanPortalData>, EmailStatsToEnvironmentScanMailScanPortalDataMapper>();
      // Each connection-details model maps to the settings parameter type of its platform. Adding
      // a platform needs a mapper class plus a line here, or the container cannot supply that
      // IMappingService.
      services.AddSingleton<IMappingService<ConnectionDetailsAmazonStorageModel, AmazonStorageSettingsParams>, ConnectionDetailsAmazonStorageModelToAmazonStorageSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsAzureStorageModel, AzureStorageSettingsParams>, ConnectionDetailsAzureStorageModelToAzureStorageSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsBoxModel, BoxSettingsParams>, ConnectionDetailsBoxModelToBoxSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsDropboxModel, DropboxSettingsParams>, ConnectionDetailsDropboxModelToDropboxSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsExchangeModel, ExchangeSettingsParams>, ConnectionDetailsExchangeModelToExchangeSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsFileSystemModel, FileSystemSettingsParams>, ConnectionDetailsFileSystemModelToFileSystemSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsGoogleAppsModel, GoogleWorkspaceSettingsParams>, ConnectionDetailsGoogleAppsModelToGoogleWorkspaceSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsGoogleCloudStorageModel, GoogleCloudSettingsParams>, ConnectionDetailsGoogleCloudStorageModelToGoogleCloudSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsGoogleTakeoutModel, GoogleTakeoutSettingsParams>, ConnectionDetailsGoogleTakeoutModelToGoogleTakeoutSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsGoogleVaultModel, GoogleVaultSettingsParams>, ConnectionDetailsGoogleVaultModelToGoogleVaultSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsHostedExchangeModel, HostedMicrosoftExchangeSettingsParams>, ConnectionDetailsHostedExchangeModelToHostedMicrosoftExchangeSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsImapModel, ImapSettingsParams>, ConnectionDetailsImapModelToImapSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsMailArchiveModel, MailArchiveSettingsParams>, ConnectionDetailsMailArchiveModelToMailArchiveSettingsParamsMapper>();
      // ConnectionDetailsOfficeModel is the source of two services, one producing
      // Microsoft365SettingsParams and one producing Microsoft365OnlineArchiveSettingsParams; the
      // requested destination type selects the mapper.
      services.AddSingleton<IMappingService<ConnectionDetailsOfficeModel, Microsoft365SettingsParams>, ConnectionDetailsOfficeModelToMicrosoft365SettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsOfficeModel, Microsoft365OnlineArchiveSettingsParams>, ConnectionDetailsOfficeModelToMicrosoft365OnlineArchiveSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsPstArchiveModel, PstArchiveSettingsParams>, ConnectionDetailsPstArchiveModelToPstArchiveSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsSharePointModel, SharepointSettingsParams>, ConnectionDetailsSharePointModelToSharepointSettingsParamsMapper>();
      services.AddSingleton<IMappingService<ConnectionDetailsZimbaModel, ZimbraSettingsParams>, ConnectionDetailsZimbaModelToZimbraSettingsParamsMapper>();
      return services;
    }

    public static IServiceCollection RegisterMigrationServiceMapping(this IServiceCollection services)
    {
      services.AddSingleton<IMappingRegistry, MicrosoftDiMappingRegistry>();
      services.AddSingleton<IMappingService, MappingResolver>();
      RegisterDomainMapping(services);
      return services;
    }
  }
}
