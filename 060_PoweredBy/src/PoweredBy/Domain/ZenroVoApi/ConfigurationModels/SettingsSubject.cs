namespace PoweredBy.Domain.ZenroVoApi.ConfigurationModels;

/// <summary>
/// Settings sections of the Azure storage settings, named as the sections are stored (the
/// settings use nameof(member) as the section name; see SectionNames.AzureStorage).
/// </summary>
public enum SettingsSubject
{
    Document,
    StorageOptions,
    AzureKeyVaultDecryption,
    CustomerSuppliedKeyDecryption,
    AzureKeyVaultEncryptionOptions,
    CustomerSuppliedKeyEncryptionOptions
}
