/*
 * Holds Azure Storage settings for export and import as plain property bags, split into basic
 * connection fields and advanced options, with FluentValidation validators for the two advanced
 * classes. Each property carries a ConfigurationMap key, and the advanced ones also carry
 * localization keys and a SettingsSection grouping. Callers set properties first and can then run
 * a validator on the advanced object. Every validator rule is wrapped in When, so a field left
 * null or empty is skipped rather than rejected. The export and import classes mirror each other
 * but differ in key suffixes and in which advanced fields exist and are checked.
 */
using System.ComponentModel.DataAnnotations;
using mireza.Migration.Core;
using FluentValidation;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.ZenroVoApi.ConfigurationModels;
using PoweredBy.Domain.Extensions;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels;

/// <summary>
/// Basic export connection fields; every property is a plain get/set over its backing field with no
/// checks, so any value, including null or empty, is stored exactly as given.
/// </summary>
public class AzureStorageExport
{
    private string _domainName;
    private string _accountName;
    private string _accountKey;
    private string _containerName;
    private AzureEnvironment _azureStorageEnvironment;

    public AzureStorageExport()
    {
    }

    [ConfigurationMap("AzureStorageDomainNameExport")]
    public string DomainName
    {
        get => _domainName;
        set => _domainName = value;
    }

    [ConfigurationMap("AzureStorageAccountNameExport")]
    public string AccountName
    {
        get => _accountName;
        set => _accountName = value;
    }

    [ConfigurationMap("AzureStorageAccountKeyExport")]
    public string AccountKey
    {
        get => _accountKey;
        set => _accountKey = value;
    }

    [ConfigurationMap("AzureStorageContainerNameExport")]
    public string ContainerName
    {
        get => _containerName;
        set => _containerName = value;
    }

    /// <summary>
    /// This property's name differs from its import counterpart, AzureStorageEnvironmentImport, so
    /// code that pairs the two classes by property name cannot match this field.
    /// </summary>
    [ConfigurationMap("AzureStorageEnvironmentExport")]
    public AzureEnvironment AzureStorageEnvironmentExport
    {
        get => _azureStorageEnvironment;
        set => _azureStorageEnvironment = value;
    }
}

/// <summary>
/// Advanced export options; every field starts as null, and the validator below treats null or
/// empty values as unset and skips their checks.
/// </summary>
public class AzureStorageExportAdvanced
{
    private int? _pageSize;
    private string _keyUrl;
    private string _clientId;
    private string _clientSecret;
    private string _tenantId;
    private string _decryptionKeyFilePath;

    public AzureStorageExportAdvanced()
    {
    }

    /// <summary>
    /// The DataAnnotations Range bounds PageSize to 1 through 1000 inclusive; the property is
    /// nullable so an absent page size is kept as null rather than defaulting to 0.
    /// </summary>
    [LocalizationAttribute("Configuration.Export_Azure_Storage_Page_Size", "Configuration.Export_Azure_Storage_Page_Size_Description")]
    [Range(1, 1000)]
    [SettingsSection(nameof(SettingsSubject.Document))]
    [ConfigurationMap("AzureStorageExportPageSize")]
    public int? PageSize
    {
        get => _pageSize;
        set => _pageSize = value;
    }

    /// <summary>
    /// The pattern accepts an optional http, https or ftp scheme in any letter case, an optional
    /// "://", a host of letters, digits, hyphens and dots that must end in a dot and a two- or
    /// three-letter suffix, an optional colon with an alphanumeric port, then any run of the listed
    /// path characters; a host with no dot, such as a bare machine name, does not match.
    /// </summary>
    [LocalizationAttribute("Configuration.Export_Azure_Storage_Encryption_Key_Url", "Configuration.Export_Azure_Storage_Encryption_Key_Url_Description")]
    [RegularExpression("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")]
    [SettingsSection(nameof(SettingsSubject.AzureKeyVaultDecryption))]
    [ConfigurationMap("AzureStorageEncryptionKeyUrlExport")]
    public string KeyUrl
    {
        get => _keyUrl;
        set => _keyUrl = value;
    }

    /// <summary>
    /// The client ID for your Entra ID Service Principal
    /// </summary>
    [LocalizationAttribute("Configuration.Export_Azure_Storage_Encryption_Client_Id", "Configuration.Export_Azure_Storage_Encryption_Client_Id_Description")]
    [RegularExpression("^[{]?[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}[}]?$")]
    [SettingsSection(nameof(SettingsSubject.AzureKeyVaultDecryption))]
    [ConfigurationMap("AzureStorageEncryptionClientIdExport")]
    public string ClientId
    {
        // The ClientId pattern accepts a GUID written as 8-4-4-4-12 hexadecimal groups, optionally
        // wrapped in braces; a value with any other grouping or a non-hex letter fails.
        get => _clientId;
        set => _clientId = value;
    }

    /// <summary>
    /// The client secret for your Entra ID Service Principal
    /// </summary>
    [LocalizationAttribute("Configuration.Export_Azure_Storage_Encryption_Client_Secret", "Configuration.Export_Azure_Storage_Encryption_Client_Secret_Description")]
    [SettingsSection(nameof(SettingsSubject.AzureKeyVaultDecryption))]
    [ConfigurationMap("AzureStorageEncryptionClientSecretExport")]
    public string ClientSecret
    {
        get => _clientSecret;
        set => _clientSecret = value;
    }

    /// <summary>
    /// The optional Entra ID Tenant ID
    /// </summary>
    [LocalizationAttribute("Configuration.AzureStorage_TenantId_Name", "Configuration.AzureStorage_TenantId_Desc")]
    [SettingsSection(nameof(SettingsSubject.AzureKeyVaultDecryption))]
    [ConfigurationMap("AzureStorageTenantIdExport")]
    public string AzureStorageTenantIdExport
    {
        get => _tenantId;
        set => _tenantId = value;
    }

    /// <summary>
    /// The local path to your customer supplied decryption key file
    /// </summary>
    [LocalizationAttribute("Configuration.Export_Azure_Cloud_Storage_Decryption_Key_File_Path", "Configuration.Export_Azure_Cloud_Storage_Decryption_Key_File_Path_Description")]
    [SettingsSection(nameof(SettingsSubject.CustomerSuppliedKeyDecryption))]
    [ConfigurationMap("AzureCloudStorageDecryptionKeyPathExport")]
    [File("AzureCloudStorageDecryptionKeyPathExport", SettingsType.Export, "Configuration.Export_Azure_Cloud_Storage_Decryption_Key_File_Path_Description_API", false)]
    public string DecryptionKeyFilePath
    {
        // DecryptionKeyFilePath is the only export setting that also carries File, which repeats
        // its configuration key and tags it with SettingsType.Export.
        get => _decryptionKeyFilePath;
        set => _decryptionKeyFilePath = value;
    }
}

/// <summary>
/// Rules are registered in the constructor, so each new validator instance carries all three
/// conditional rules; ClientSecret, tenant and key path have none.
/// </summary>
public class AzureStorageExportAdvancedValidator : AbstractValidator<AzureStorageExportAdvanced>
{
    public AzureStorageExportAdvancedValidator()
    {
        // When guards the range rule so a null PageSize passes; no literal bounds appear here, as
        // the extension is given only the model type.
        this.When(x => x.PageSize.HasValue, () 
                => { RuleFor(x => x.PageSize).InclusiveBetweenRangeFromAttribute<AzureStorageExportAdvanced>(); });

        // Null and empty strings both skip the pattern check, so clearing KeyUrl is accepted; only
        // a non-empty value has to match.
        this.When(x => !string.IsNullOrEmpty(x.KeyUrl), () 
                => { RuleFor(x => x.KeyUrl).MatchesRegularExpressionFromAttribute<AzureStorageExportAdvanced>(); });

        // Same guard as KeyUrl: an empty ClientId is allowed, a non-empty one must fit the GUID
        // pattern.
        this.When(x => !string.IsNullOrEmpty(x.ClientId), () 
                => { RuleFor(x => x.ClientId).MatchesRegularExpressionFromAttribute<AzureStorageExportAdvanced>(); });
    }
}

/// <summary>
/// Import counterpart of AzureStorageExport with the same five pass-through fields; only the
/// configuration keys end in Import and the environment property carries the Import suffix.
/// </summary>
public class AzureStorageImport
{
    private string _domainName;
    private string _accountName;
    private string _accountKey;
    private string _containerName;
    private AzureEnvironment _azureStorageEnvironment;

    public AzureStorageImport()
    {
    }

    [ConfigurationMap("AzureStorageDomainNameImport")]
    public string DomainName
    {
        get => _domainName;
        set => _domainName = value;
    }

    [ConfigurationMap("AzureStorageAccountNameImport")]
    public string AccountName
    {
        get => _accountName;
        set => _accountName = value;
    }

    [ConfigurationMap("AzureStorageAccountKeyImport")]
    public string AccountKey
    {
        get => _accountKey;
        set => _accountKey = value;
    }

    [ConfigurationMap("AzureStorageContainerNameImport")]
    public string ContainerName
    {
        get => _containerName;
        set => _containerName = value;
    }

    [ConfigurationMap("AzureStorageEnvironmentImport")]
    public AzureEnvironment AzureStorageEnvironmentImport
    {
        get => _azureStorageEnvironment;
        set => _azureStorageEnvironment = value;
    }
}

/// <summary>
/// Advanced import options; unlike the export class, KeyUrl and ClientId carry no RegularExpression
/// attribute, and MaxFileSize and CompressObjects exist only here.
/// </summary>
public class AzureStorageImportAdvanced
{
    private long? _maxFileSize;
    private bool? _compressObjects;
    private string _keyUrl;
    private string _clientId;
    private string _clientSecret;
    private string _tenantId;
    private string _encryptionKeyFilePath;

    public AzureStorageImportAdvanced()
    {
    }

    /// <summary>
    /// The upper bound is computed left to right: 200 * 1024 * 1024 = 209,715,200 still fits in
    /// int, and multiplying by 1024L promotes to long, giving 214,748,364,800 (200 GiB); the long
    /// suffix is what keeps the last step from overflowing int.
    /// </summary>
    [LocalizationAttribute("Configuration.Import_Azure_Storage_Max_File_Size", "Configuration.Import_Azure_Storage_Max_File_Size_Description")]
    [Range(1, 200 * 1024 * 1024 * 1024L)]
    [ConfigurationMap("AzureStorageMaxFileSizeImport")]
    [SettingsSection(nameof(SettingsSubject.StorageOptions))]
    public long? MaxFileSize
    {
        get => _maxFileSize;
        set => _maxFileSize = value;
    }

    /// <summary>
    /// Nullable so that an unset value stays null and is kept apart from an explicit false.
    /// </summary>
    [LocalizationAttribute("Configuration.Import_Azure_Storage_Compress_Objects", "Configuration.Import_Azure_Storage_Compress_Objects_Description")]
    [ConfigurationMap("AzureStorageCompressObjectsImport")]
    [SettingsSection(nameof(SettingsSubject.StorageOptions))]
    public bool? CompressObjects
    {
        get => _compressObjects;
        set => _compressObjects = value;
    }

    /// <summary>
    /// Azure Key Vault Key URI used for data encryption
    /// </summary>
    [LocalizationAttribute("Configuration.Import_Azure_Storage_Encryption_Key_Url", "Configuration.Import_Azure_Storage_Encryption_Key_Url_Description")]
    [ConfigurationMap("AzureStorageEncryptionKeyUrlImport")]
    [SettingsSection(nameof(SettingsSubject.AzureKeyVaultEncryptionOptions))]
    public string KeyUrl
    {
        get => _keyUrl;
        set => _keyUrl = value;
    }

    [LocalizationAttribute("Configuration.Import_Azure_Storage_Encryption_Client_Id", "Configuration.Import_Azure_Storage_Encryption_Client_Id_Description")]
    [ConfigurationMap("AzureStorageEncryptionClientIdImport")]
    [SettingsSection(nameof(SettingsSubject.AzureKeyVaultEncryptionOptions))]
    public string ClientId
    {
        get => _clientId;
        set => _clientId = value;
    }

    /// <summary>
    /// Client Secret of the above Principal
    /// </summary>
    [LocalizationAttribute("Configuration.Import_Azure_Storage_Encryption_Client_Secret", "Configuration.Import_Azure_Storage_Encryption_Client_Secret_Description")]
    [ConfigurationMap("AzureStorageEncryptionClientSecretImport")]
    [SettingsSection(nameof(SettingsSubject.AzureKeyVaultEncryptionOptions))]
    public string ClientSecret
    {
        get => _clientSecret;
        set => _clientSecret = value;
    }

    /// <summary>
    /// TenantId specific to the Tenant of the Service Principal in question (Client Id)
    /// </summary>
    [LocalizationAttribute("Configuration.AzureStorage_TenantId_Name", "Configuration.AzureStorage_TenantId_Desc")]
    [ConfigurationMap("AzureStorageTenantIdImport")]
    [SettingsSection(nameof(SettingsSubject.AzureKeyVaultEncryptionOptions))]
    public string AzureStorageTenantIdImport
    {
        get => _tenantId;
        set => _tenantId = value;
    }

    /// <summary>
    /// The local path to your customer supplied encryption key file.
    /// </summary>
    [LocalizationAttribute("Configuration.Import_Azure_Storage_Encryption_Key_File_Path", "Configuration.Import_Azure_Storage_Encryption_Key_File_Path_Description")]
    [ConfigurationMap("AzureCloudStorageEncryptionKeyPathImport")]
    [SettingsSection(nameof(SettingsSubject.CustomerSuppliedKeyEncryptionOptions))]
    [File("AzureCloudStorageEncryptionKeyPathImport", SettingsType.Import, "Configuration.Import_Azure_Storage_Encryption_Key_File_Path_Description_API", false)]
    public string EncryptionKeyFilePath
    {
        get => _encryptionKeyFilePath;
        set => _encryptionKeyFilePath = value;
    }
}

/// <summary>
/// Only MaxFileSize gets a rule; key URL, client, secret, tenant and key path values are accepted
/// as set.
/// </summary>
public class AzureStorageImportAdvancedValidator : AbstractValidator<AzureStorageImportAdvanced>
{
    public AzureStorageImportAdvancedValidator()
    {
        // A null MaxFileSize skips the check; with a value, the Range attribute above allows 1
        // through 214,748,364,800, so 0 falls outside it.
        this.When(x => x.MaxFileSize.HasValue, () 
                => { RuleFor(x => x.MaxFileSize).InclusiveBetweenRangeFromAttribute<AzureStorageImportAdvanced>(); });
    }
}
