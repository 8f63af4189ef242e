/*
 * Turns a migration Configuration into a fingerprint string of its batch-relevant settings.
 * ComputeHash asks the injected provider for four settings objects: the general batch settings,
 * the general advanced settings, and the advanced settings of the chosen source and destination
 * platforms. It packs them into one array, serializes that array to compact JSON with properties
 * sorted by name and enums written as strings, and hashes the text with StringUtil.SHA256 before
 * StringUtil.ByteArrayToString turns the bytes into a string. The two platform switches choose
 * which settings type to fetch and throw NotSupportedException for any platform they don't list,
 * so a configuration with an unlisted source or destination cannot be hashed.
 */
namespace PoweredBy.Domain.BatchConfigSettingsHashing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using mireza.Common;
    using mireza.Migration.Core;
    using ConfigurationModels;
    using ConfigurationModels.Domain;
    using Interfaces;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Newtonsoft.Json.Serialization;

    public class BatchConfigSettingsHasher : IBatchConfigSettingsHasher
    {
        /// <summary>
        /// This provider supplies every settings object that goes into the hash. The constructor
        /// rejects null, so ComputeHash can call it without checks.
        /// </summary>
        private readonly IConfigurationProvider configurationProvider;

        public BatchConfigSettingsHasher(IConfigurationProvider configurationProvider)
        {
            this.configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        }

        /// <summary>
        /// These shared static settings make the JSON text depend only on the settings values.
        /// Sorted property names fix the member order, StringEnumConverter writes enum values by
        /// name rather than by number, and Formatting.None keeps whitespace from varying. Changing
        /// any of these changes the text and therefore every hash, so hashes stored earlier would
        /// no longer match.
        /// </summary>
        private static readonly JsonSerializerSettings DeterministicJsonSettings = new JsonSerializerSettings {
            ContractResolver = new SortedPropertyContractResolver(),
            Converters = { new StringEnumConverter() },
            Formatting = Formatting.None
        };

        /// <summary>
        /// Two configurations get the same string when their four selected settings objects
        /// serialize identically; fields outside those objects do not affect the result. If the
        /// provider returns null for an entry, that entry is written as null in the array and still
        /// counts toward the hash.
        /// </summary>
        public string ComputeHash(Configuration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration)); // net48 has no ArgumentNullException.ThrowIfNull

            // The array order is part of the hash, because JSON arrays keep element order and
            // swapping two entries changes the text. The elements are evaluated in order, so an
            // unsupported source platform throws before the destination platform is looked at.
            var hashingData = new object[]
            {
                this.configurationProvider.GetConfiguration<BatchGeneralMigration>(configuration),
                this.configurationProvider.GetConfiguration<GeneralMigrationAdvanced>(configuration),
                this.GetBaseConfigurationSetting(configuration),
                this.GetBaseConfigurationSettingImport(configuration)
            };

            // For example, a settings object with properties Zeta = 1 and Alpha = Mode.Fast (an
            // enum) serializes as {"Alpha":"Fast","Zeta":1}, whatever order the properties are
            // declared in.
            var settingsAsString = JsonConvert.SerializeObject(hashingData, DeterministicJsonSettings);

            return StringUtil.ByteArrayToString(StringUtil.SHA256(settingsAsString));
        }

        /// <summary>
        /// Maps the source platform to the advanced-settings type the provider should load for it.
        /// SharePoint2007 and SharePoint2010 share one type. A new source platform needs a case
        /// here, or hashing throws for it.
        /// </summary>
        private object GetBaseConfigurationSetting(Configuration configuration)
        {
            switch (configuration.MigrationPlatform)
            {
                case MigrationPlatformExport.AmazonStorage:
                    return this.configurationProvider.GetConfiguration<AmazonStorageExportAdvanced>(configuration);
                case MigrationPlatformExport.AzureStorage:
                    return this.configurationProvider.GetConfiguration<AzureStorageExportAdvanced>(configuration);
                case MigrationPlatformExport.Box:
                    return this.configurationProvider.GetConfiguration<BoxExportAdvancedSettings>(configuration);
                case MigrationPlatformExport.Dropbox:
                    return this.configurationProvider.GetConfiguration<DropBoxExportAdvancedSettings>(configuration);
                case MigrationPlatformExport.Exchange:
                    return this.configurationProvider.GetConfiguration<ExchangeNewVersionExportAdvanced>(configuration);
                case MigrationPlatformExport.FileSystem:
                    return this.configurationProvider.GetConfiguration<FileSystemExportAdvanced>(configuration);
                case MigrationPlatformExport.GoogleAppsMigration:
                    return this.configurationProvider.GetConfiguration<GoogleAppsExportAdvanced>(configuration);
                case MigrationPlatformExport.GoogleCloudStorage:
                    return this.configurationProvider.GetConfiguration<GoogleCloudStorageExportAdvanced>(configuration);
                case MigrationPlatformExport.GoogleTakeout:
                    return this.configurationProvider.GetConfiguration<GoogleTakeoutExportAdvancedSettings>(configuration);
                case MigrationPlatformExport.GoogleVault:
                    return this.configurationProvider.GetConfiguration<GoogleVaultSettingsExportAdvanced>(configuration);
                case MigrationPlatformExport.HostedExchange:
                    return this.configurationProvider.GetConfiguration<HostedExchangeExportAdvanced>(configuration);
                case MigrationPlatformExport.Imap:
                    return this.configurationProvider.GetConfiguration<ImapExportAdvanced>(configuration);
                case MigrationPlatformExport.MailArchive:
                    return this.configurationProvider.GetConfiguration<MailArchiveExportAdvancedSettings>(configuration);
                case MigrationPlatformExport.Office365:
                    return this.configurationProvider.GetConfiguration<OfficeExportAdvanced>(configuration);
                case MigrationPlatformExport.Pst:
                    return this.configurationProvider.GetConfiguration<PstExportAdvancedSettings>(configuration);
                    case MigrationPlatformExport.SharePoint2007:
                case MigrationPlatformExport.SharePoint2010:
                    return this.configurationProvider.GetConfiguration<SharePointExportAdvanced>(configuration);
                case MigrationPlatformExport.Zimbra:
                    return this.configurationProvider.GetConfiguration<ZimbraSettingsExportAdvanced>(configuration);
                case MigrationPlatformExport.DummyPlatform:
                    return this.configurationProvider.GetConfiguration<DummyPlatformAdvanced>(configuration);
                default:
                    throw new NotSupportedException($"Config hasher for {configuration.MigrationPlatform} not supported yet.");
            }
        }

        /// <summary>
        /// Does the same mapping for the destination platform. Only seven destinations are listed,
        /// and any other one throws even when its source platform is supported.
        /// </summary>
        private object GetBaseConfigurationSettingImport(Configuration configuration)
        {
            switch (configuration.MigrationPlatformImport)
            {
                case MigrationPlatformImport.AmazonStorage:
                    return this.configurationProvider.GetConfiguration<AmazonStorageImportAdvanced>(configuration);
                case MigrationPlatformImport.AzureStorage:
                    return this.configurationProvider.GetConfiguration<AzureStorageImportAdvanced>(configuration);
                case MigrationPlatformImport.Exchange:
                    return this.configurationProvider.GetConfiguration<ExchangeNewVersionImportAdvanced>(configuration);
                case MigrationPlatformImport.GoogleApps:
                    return this.configurationProvider.GetConfiguration<GoogleAppsImportAdvanced>(configuration);
                case MigrationPlatformImport.GoogleVault:
                    return this.configurationProvider.GetConfiguration<GoogleVaultImportAdvanced>(configuration);
                case MigrationPlatformImport.GoogleCloudStorage:
                    return this.configurationProvider.GetConfiguration<GoogleCloudStorageImportAdvanced>(configuration);
                case MigrationPlatformImport.Office365:
                    return this.configurationProvider.GetConfiguration<OfficeImportAdvanced>(configuration);
                default:
                    throw new NotSupportedException($"Config hasher for {configuration.MigrationPlatformImport} not supported yet.");
            }
        }

        /// <summary>
        /// This contract resolver lists the properties of every type in ordinal order of their JSON
        /// names. The output therefore does not depend on declaration order or reflection order.
        /// </summary>
        private sealed class SortedPropertyContractResolver : DefaultContractResolver
        {
            public SortedPropertyContractResolver()
            {
            }

            /// <summary>
            /// PropertyName is the JSON name after any JsonProperty rename. Ordinal comparison
            /// sorts by character code regardless of culture, so "Zeta" comes before "alpha"
            /// because 'Z' (90) is below 'a' (97).
            /// </summary>
            protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization)
                    .OrderBy(property => property.PropertyName, StringComparer.Ordinal)
                    .ToList();
            }
        }
    }
}
