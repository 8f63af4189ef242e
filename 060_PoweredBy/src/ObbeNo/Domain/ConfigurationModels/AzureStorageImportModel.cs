/*
 * Defines the account-level settings for an Azure Storage import. It adds a domain name and an
 * Azure environment to the inherited account name, key and container, and carries the advanced
 * options as a nested object typed through IConfigurationModel.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class AzureStorageImportModel : AzureStorageSettingsModel, IConfigurationModel<AzureStorageImportAdvancedModel>
    {
        [LocalizedRequired]
        [Localization("Configuration.Settings_Azure_Storage_Domain_Name", "Configuration.Settings_Azure_Storage_Domain_Name_Description")]
        [LocalizedRegularExpression(@"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[w|W]{0,3}\.)?([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9]){1,}?)$")]
        [Readonly]
        [SettingsSection("AccountDetails")]
        public string DomainName { get; set; }

        [LocalizedRequired]
        [Localization("Configuration.AzureStorage_AzureEnvironment_Name", "Configuration.AzureStorage_AzureEnvironment_Desc")]
        [SettingsSection("AccountDetails")]
        public AzureEnvironment AzureStorageEnvironmentImport { get; set; }

        public AzureStorageImportAdvancedModel AdvancedSettings { get; set; }
    }
}
