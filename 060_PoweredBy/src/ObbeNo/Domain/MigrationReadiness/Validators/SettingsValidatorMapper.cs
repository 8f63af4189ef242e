/*
 * Works out which configuration settings a readiness check must validate for a given
 * configuration. GetSettingsValidationContext picks the source settings type pair from
 * ExportSettingsMaps by the export platform and the destination pair from ImportSettingsMaps by
 * the import platform, adds the general migration pair, and reflects over each type's properties.
 * A property is kept only when its configuration name is a key of ConfigurationProperties, it is
 * not ignored for the relevant platform, and it has a non-empty localization name key. Its message
 * and check kind come from the matching Configuration property's attribute.
 */
using System.Reflection;
using mireza.Common.MigrationReadiness;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.MigrationReadiness.Validators;

/// <summary>
/// Обеспечивает сопоставление настроек. Так необходим определенный набор настроек для каждой операции
/// </summary>
public class SettingsValidatorMapper
{
    /// <summary>
    /// Хранит соответствие Имени из атрибута 
    /// </summary>
    public static Dictionary<string, PropertyInfo> ConfigurationProperties = typeof(Configuration).GetProperties()
        .Where(info => info.GetCustomAttribute<MigrationReadinessAttribute>() is not null)
        .ToDictionary(info => info.Name, info => info);

    /// <summary>
    /// Indexer initializers assign in order, so a repeated key keeps its last entry: Office365
    /// resolves to ExchangeNewVersionImport and ExchangeNewVersionImportAdvanced, not OfficeImport.
    /// A platform missing here makes the lookup in GetSettingsValidationContext throw
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<MigrationPlatformImport, SettingsMap> ImportSettingsMaps = new()
    {
        [MigrationPlatformImport.Office365] = SettingsMap.BuildMapping<OfficeImport, OfficeImportAdvanced>(),
        [MigrationPlatformImport.Office365] = SettingsMap.BuildMapping<ExchangeNewVersionImport, ExchangeNewVersionImportAdvanced>(),
        [MigrationPlatformImport.Exchange2007] = SettingsMap.BuildMapping<ExchangeNewVersionImport, ExchangeNewVersionImportAdvanced>(),
        [MigrationPlatformImport.Exchange2010] = SettingsMap.BuildMapping<ExchangeNewVersionImport, ExchangeNewVersionImportAdvanced>(),
        [MigrationPlatformImport.Exchange2013] = SettingsMap.BuildMapping<ExchangeNewVersionImport, ExchangeNewVersionImportAdvanced>(),
        [MigrationPlatformImport.Exchange2016] = SettingsMap.BuildMapping<ExchangeNewVersionImport, ExchangeNewVersionImportAdvanced>(),
        [MigrationPlatformImport.Exchange2019] = SettingsMap.BuildMapping<ExchangeNewVersionImport, ExchangeNewVersionImportAdvanced>(),
        [MigrationPlatformImport.GoogleApps] = SettingsMap.BuildMapping<GoogleAppsImport, GoogleAppsImportAdvanced>(),
        [MigrationPlatformImport.GoogleVault] = SettingsMap.BuildMapping<GoogleVaultSettingsImport, GoogleVaultImportAdvanced>(),
        [MigrationPlatformImport.AzureStorage] = SettingsMap.BuildMapping<AzureStorageImport, AzureStorageImportAdvanced>(),
        [MigrationPlatformImport.GoogleCloudStorage] = SettingsMap.BuildMapping<GoogleCloudStorageImport, GoogleCloudStorageImportAdvanced>(),
        [MigrationPlatformImport.AmazonStorage] = SettingsMap.BuildMapping<AmazonStorageImport, AmazonStorageImportAdvanced>(),
    };

    /// <summary>
    /// Хранит соответствие платформы-источника паре типов ее настроек (обычных и advanced) <br/>
    /// У каждого коннектора могут быть свои настройки. <br/>
    /// Которые необходимо проверить. Для этого предназначена данная мапа
    /// </summary>
    private static Dictionary<MigrationPlatformExport, SettingsMap> ExportSettingsMaps = new()
    {
        [MigrationPlatformExport.Pst] = SettingsMap.BuildMapping<PstExportSettings, PstExportAdvancedSettings>(),
        [MigrationPlatformExport.GoogleAppsMigration] = SettingsMap.BuildMapping<GoogleAppsExport, GoogleAppsExportAdvanced>(),
        [MigrationPlatformExport.Office365] = SettingsMap.BuildMapping<ExchangeNewVersionExport, ExchangeNewVersionExportAdvanced>(),
        [MigrationPlatformExport.Exchange2007] = SettingsMap.BuildMapping<ExchangeNewVersionExport, ExchangeNewVersionExportAdvanced>(),
        [MigrationPlatformExport.Exchange2010] = SettingsMap.BuildMapping<ExchangeNewVersionExport, ExchangeNewVersionExportAdvanced>(),
        [MigrationPlatformExport.Exchange2013] = SettingsMap.BuildMapping<ExchangeNewVersionExport, ExchangeNewVersionExportAdvanced>(),
        [MigrationPlatformExport.Exchange2016] = SettingsMap.BuildMapping<ExchangeNewVersionExport, ExchangeNewVersionExportAdvanced>(),
        [MigrationPlatformExport.Exchange2019] = SettingsMap.BuildMapping<ExchangeNewVersionExport, ExchangeNewVersionExportAdvanced>(),
        [MigrationPlatformExport.Imap] = SettingsMap.BuildMapping<ImapExport, ImapExportAdvanced>(),
        [MigrationPlatformExport.Zimbra] = SettingsMap.BuildMapping<ZimbraSettingsExport, ZimbraSettingsExportAdvanced>(),
        [MigrationPlatformExport.FileSystem] = SettingsMap.BuildMapping<FileSystemExport, FileSystemExportAdvanced>(),
        [MigrationPlatformExport.Office365] = SettingsMap.BuildMapping<OfficeExport, OfficeExportAdvanced>(),
        [MigrationPlatformExport.HostedExchange] = SettingsMap.BuildMapping<HostedExchangeExport, ExchangeNewVersionExportAdvanced>(),
        [MigrationPlatformExport.MailArchive] = SettingsMap.BuildMapping<MailArchiveExportSettings, MailArchiveExportAdvancedSettings>(),
        [MigrationPlatformExport.Box] = SettingsMap.BuildMapping<BoxExportSettings, BoxExportAdvancedSettings>(),
        [MigrationPlatformExport.Dropbox] = SettingsMap.BuildMapping<DropBoxExportSettings, DropBoxExportAdvancedSettings>(),
        [MigrationPlatformExport.Office365] = SettingsMap.BuildMapping<SharePointExport, SharePointExportAdvanced>(),
        [MigrationPlatformExport.SharePoint] = SettingsMap.BuildMapping<SharePointExport, SharePointExportAdvanced>(),
        // (SharePoint to file system has no export platform of its own in MigrationPlatformExport: its row is covered by SharePoint above.)
        [MigrationPlatformExport.GoogleVault] = SettingsMap.BuildMapping<GoogleVaultSettingsExport, GoogleVaultSettingsExportAdvanced>(),
        [MigrationPlatformExport.GoogleTakeout] = SettingsMap.BuildMapping<GoogleTakeoutExport, GoogleTakeoutExportAdvancedSettings>(),
        [MigrationPlatformExport.AzureStorage] = SettingsMap.BuildMapping<AzureStorageExport, AzureStorageExportAdvanced>(),
        [MigrationPlatformExport.GoogleCloudStorage] = SettingsMap.BuildMapping<GoogleCloudStorageExport, GoogleCloudStorageExportAdvanced>(),
        [MigrationPlatformExport.AmazonStorage] = SettingsMap.BuildMapping<AmazonStorageExport, AmazonStorageExportAdvanced>(),
    };

    /// <summary>
    /// Возвращает необходимый набор настроек на проверку 
    /// </summary>
    public static IList<SettingValidationContext> GetSettingsValidationContext(Configuration configuration)
    {
        // Builds the full list in three groups with orders 0, 1 and 2: source settings, then
        // destination settings, then the general migration settings that every platform pair
        // shares.
        var result = new List<SettingValidationContext>();
        var generalMigrationSettings = SettingsMap.BuildMapping<GeneralMigration, GeneralMigrationAdvanced>();
        var order = 0;
        // The post-increment passes the current value, so the source group gets 0. The export key
        // is the configuration's MigrationPlatform, and Office365 resolves to SharePointExport and
        // SharePointExportAdvanced, its last entry in ExportSettingsMaps. For an Imap source,
        // every kept property of ImapExport and ImapExportAdvanced gets order 0 and
        // SourceSettings.
        result.AddRange(GetSettingsFormObject(configuration, ExportSettingsMaps[configuration.MigrationPlatform], order++, ValidatorType.SourceSettings));
        // The destination pair is looked up by the import platform and gets order 1.
        result.AddRange(GetSettingsFormObject(configuration, ImportSettingsMaps[configuration.MigrationPlatformImport], order++, ValidatorType.DestinationSettings));
        result.AddRange(GetSettingsFormObject(configuration, generalMigrationSettings, order++, ValidatorType.GeneralSettings));
        return result;
    }

    /// <summary>
    /// Вытаскивает настройки для переданной пары объектов. Обычный и advanced
    /// </summary>
    private static IList<SettingValidationContext> GetSettingsFormObject(Configuration configuration, SettingsMap settingsMap, int order, ValidatorType validatorType)
    {
        var result = new List<SettingValidationContext>();

        // Basic settings come before advanced ones, and both share the same order and validator
        // type, so within one group the list keeps this sequence.
        result.AddRange(GetSettingsFormObject(configuration, settingsMap.Domain, order, validatorType));
        result.AddRange(GetSettingsFormObject(configuration, settingsMap.DomainAdv, order, validatorType));

        return result;
    }

    /// <summary>
    /// Вытаскивает настройки для переданного объекта
    /// ---
    /// Фильтрует свойства объекта по наличию атрибута <see cref="MigrationReadinessAttribute"/> и если он есть
    /// - проверяем на игнор конкретной платформы <see cref="IgnoreForPlatformAttribute"/>, если нет то пытаемся вытащить аттрибут <see cref="LocalizationAttribute"/> чтобы заполнить валидатор  <br/>
    /// - создается <see cref="SettingValidationContext"/> информация о соответствии настройке и его проверке <br/>
    /// - в результат попадают только настройки, для которых известно имя.
    /// 
    /// </summary>
    private static IList<SettingValidationContext> GetSettingsFormObject(Configuration configuration,
        System.Type type, int order, ValidatorType validatorType)
    {
        SettingValidationContext settingContext;
        var settingsValidationContexts = new List<SettingValidationContext>();
        // Only properties whose configuration name, taken from ConfigurationMapAttribute or from
        // the property's own name, is a key of ConfigurationProperties are considered; every other
        // property is dropped without error.
        var readinessSettingPropertyInfos = type.GetProperties()
            .Where(info => ConfigurationProperties.ContainsKey(GetConfigurationPropertyName(info))).ToList();
        // A type with no matching properties yields an empty list rather than null, so callers can
        // pass it straight to AddRange.
        if (readinessSettingPropertyInfos.Count == 0)
        {
            return settingsValidationContexts;
        }
        foreach (var propertyInfo in readinessSettingPropertyInfos)
        {
            var ignoreAttribute = propertyInfo.GetCustomAttribute<IgnoreForPlatformAttribute>();
            // && binds tighter than ||, so a property is skipped only when its
            // IgnoreForPlatformAttribute matches the export platform in the source group or the
            // import platform in the destination group; general settings are never skipped here.
            // With no attribute, ?. gives null, which is not == true, so the property stays.
            if (ignoreAttribute?.Ignore(configuration.MigrationPlatform) == true &&
                validatorType == ValidatorType.SourceSettings ||
                ignoreAttribute?.Ignore(configuration.MigrationPlatformImport) == true &&
                validatorType == ValidatorType.DestinationSettings)
            {
                continue;
            }
            settingContext = new SettingValidationContext()
            {
                Order = order,
                ValidatorType = validatorType
            };

            settingContext.ConfigurationPropertyName = GetConfigurationPropertyName(propertyInfo);
            // Message and ValidateType come from the attribute on the Configuration property, not
            // from the domain property. The ! holds because ConfigurationProperties contains only
            // properties that carry MigrationReadinessAttribute.
            var sourceMigrationReadinessAttribute =
                ConfigurationProperties[settingContext.ConfigurationPropertyName]
                    .GetCustomAttribute<MigrationReadinessAttribute>()!;
            settingContext.Message = sourceMigrationReadinessAttribute.Message;
            settingContext.ValidateType = sourceMigrationReadinessAttribute.ValidateType;
            // The name key comes from the domain property's own LocalizationAttribute, not from
            // the Configuration property.
            var localizationAttribute = propertyInfo.GetCustomAttribute<LocalizationAttribute>();
            if (localizationAttribute is not null)
            {
                settingContext.SettingName = localizationAttribute.NameKey;
            }

            // Checked after the context is filled, so an unnamed setting is dropped even though
            // its message and check kind were already read.
            if (string.IsNullOrEmpty(settingContext.SettingName)) continue;

            settingsValidationContexts.Add(settingContext);
        }

        return settingsValidationContexts;
    }

    /// <summary>
    /// Возвращает имя свойства из переданной информации. Является ссылкой на то имя по которому мы гарантированно получим полное название всех параметров из конфигурации <br/>
    /// Если пришел <see cref="ConfigurationMapAttribute"/> значит будет использовать напрямую имя свойства из конфигурации 
    /// </summary>
    private static string GetConfigurationPropertyName(PropertyInfo propertyInfo)
    {
        var sourcePropertyName = propertyInfo.Name;
        var sourceMapAttribute = propertyInfo.GetCustomAttribute<ConfigurationMapAttribute>();
        // When the attribute is present, only its PropertyName is used. A property whose own name
        // matches a Configuration property, but whose mapped name does not, is therefore dropped
        // by the filter in GetSettingsFormObject.
        if (sourceMapAttribute is not null)
        {
            sourcePropertyName = sourceMapAttribute.PropertyName;
        }

        return sourcePropertyName;
    }
}
