/*
 * Turns a migration configuration into a JSON string and back, and collects the files it
 * references into one map keyed by property name. JSON is encrypted with a key made from the
 * instance id and the migration id, and plain JSON passes through when no instance id is set. The
 * Guid overloads, CopyConfigurationForNewBatch and the string helpers all go through the same
 * serialize, deserialize and decrypt path, so a text written under one migration id is read back
 * only with that same id. Two GetConfigurationFiles overloads pick the referenced files by
 * platform and authentication method, reading them either from stored project files or from disk.
 */
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using static MelveVia.Grpc.Common.Interfaces.IStorageLocationManager;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public static class ConfigurationUtils
    {
        private static readonly Logger _log = LogManager.GetLogger(d.gj(-801174701));
        /// <summary>
        /// Shared by every serialize and deserialize call here, so enums are written and read by
        /// name rather than number and a configuration keeps its enum values through a round trip.
        /// </summary>
        private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> { new StringEnumConverter() }
        };

        /// <summary>
        /// The Guid is turned into a string with the default ToString format. That string becomes
        /// part of the key, so a caller using the string overloads must pass the same text to get
        /// the same key.
        /// </summary>
        public static string SerializeConfiguration(mireza.Migration.Core.Configuration configuration, Guid migrationId)
        {
            return SerializeConfiguration(configuration, migrationId.ToString());
        }

        /// <summary>
        /// The key is the instance id followed by the migration id. For example, instance "A1" and
        /// migration "m-7" give the key "A1m-7", and the same pair must reach
        /// DecryptConfigurationString later.
        /// </summary>
        private static string SerializeConfiguration(mireza.Migration.Core.Configuration configuration, string migrationId)
        {
            var keyParam = GetInstanceId();

            // Only a null instance id skips encryption here. An empty id still reaches EncStr,
            // with the migration id alone as the key.
            if (keyParam == null)
                return JsonConvert.SerializeObject(configuration, Formatting.None, _serializerSettings);

            return StringUtil.EncStr(JsonConvert.SerializeObject(configuration, Formatting.None, _serializerSettings), keyParam + migrationId);
        }

        /// <summary>
        /// Every method in this class reads the instance id through this one call. Its nullable
        /// result decides whether text is encrypted or left as plain JSON.
        /// </summary>
        private static string? GetInstanceId()
        {
            return InstanceHelper.GetInstanceId();
        }

        /// <summary>
        /// slaveSide defaults to true, so callers that leave it out get a configuration marked as
        /// slave side.
        /// </summary>
        public static mireza.Migration.Core.Configuration DeserializeConfiguration(string configuration, Guid migrationId, bool slaveSide = true)
        {
            return DeserializeConfiguration(configuration, migrationId.ToString(), slaveSide);
        }

        /// <summary>
        /// Decrypts with the source id, rewrites the name, resets LastMigrationStartTime to the
        /// epoch, stores the new id in ApplicationName, then re-encrypts with the new id.
        /// Re-encrypting is required because the key contains the migration id, so text still keyed
        /// to sourceConfigurationId would not decrypt under newConfigurationId.
        /// </summary>
        public static string CopyConfigurationForNewBatch(string configuration, Guid sourceConfigurationId, Guid newConfigurationId, string newBatchName)
        {
            var deserializedConfiguration = DeserializeConfiguration(configuration, sourceConfigurationId);

            deserializedConfiguration.ConfigurationName = newBatchName;
            deserializedConfiguration.LastMigrationStartTime = DateTimeUtility.EpochTime;
            deserializedConfiguration.ApplicationName = newConfigurationId.ToString();

            return SerializeConfiguration(deserializedConfiguration, newConfigurationId);
        }

        /// <summary>
        /// SlaveSide is assigned before InitStorageContext runs, so the context is set up on an
        /// object that already holds the caller's flag. The wrapper is returned as its base
        /// configuration type.
        /// </summary>
        public static mireza.Migration.Core.Configuration DeserializeConfiguration(string configuration, string migrationId, bool slaveSide = true)
        {
            var wrapper = DeserializeConfigurationWrapper(configuration, migrationId);
            wrapper.SlaveSide = slaveSide;
            wrapper.InitStorageContext();
            return wrapper;
        }

        /// <summary>
        /// An empty or null migration id throws even when the text is plain JSON, because the check
        /// runs before the plain-text test.
        /// </summary>
        private static ConfigurationWrapper DeserializeConfigurationWrapper(string configuration, string migrationId)
        {
            if (string.IsNullOrEmpty(migrationId))
                throw new ArgumentNullException(d.gj(-801174662));

            var keyParam = GetInstanceId();

            // The text is parsed directly when no instance id is set or when it starts with the
            // plain-text prefix tested here. The prefix check lets unencrypted configurations be
            // read on an instance that has an id.
            if (keyParam == null || configuration.StartsWith(d.gj(-801171563)))
                return JsonConvert.DeserializeObject<ConfigurationWrapper>(configuration, _serializerSettings);

            // Any other text is decrypted first. DecryptConfigurationString reads the instance id
            // again and builds the same key as the serialize path.
            return JsonConvert.DeserializeObject<ConfigurationWrapper>(DecryptConfigurationString(configuration, migrationId), _serializerSettings);
        }

        /// <summary>
        /// A non-empty instanceId overrides the current instance's id, which allows decrypting text
        /// written by another instance. A null or empty instanceId falls back to GetInstanceId.
        /// </summary>
        public static string DecryptConfigurationString(string configuration, string migrationId, string instanceId = null)
        {
            var keyParam = string.IsNullOrEmpty(instanceId) ? GetInstanceId() : instanceId;

            // Unlike the deserializer, this treats an empty instance id the same as a missing one
            // and returns the text unchanged. Text that already starts with the plain-text prefix
            // is also returned as is, so decrypting plain JSON does nothing.
            if (string.IsNullOrEmpty(keyParam) || configuration.StartsWith(d.gj(-801171563)))
                return configuration;

            // Same key layout as encryption: instance id followed by migration id. For example,
            // "A1" and "m-7" give "A1m-7".
            return StringUtil.DeStr(configuration, keyParam + migrationId);
        }

        /// <summary>
        /// Mirror of DecryptConfigurationString. Only text that starts with the plain-text prefix
        /// is encrypted, and anything else is returned as is, on the view that it is already
        /// encrypted.
        /// </summary>
        public static string EncryptConfigurationString(string configuration, string migrationId, string instanceId = null)
        {
            var keyParam = string.IsNullOrEmpty(instanceId) ? GetInstanceId() : instanceId;

            if (string.IsNullOrEmpty(keyParam) || !configuration.StartsWith(d.gj(-801171563)))
                return configuration;

            return StringUtil.EncStr(configuration, keyParam + migrationId);
        }

        /// <summary>
        /// Builds the file map from project files that are already stored, not from disk, so no
        /// path here has to exist. A null or empty projectFiles list yields an empty dictionary.
        /// Each property is included only when its path is set, the platform and authentication
        /// method call for it, and a project file with the property's name exists.
        /// </summary>
        public static Dictionary<string, MigrationStartFileData> GetConfigurationFiles(mireza.Migration.Core.Configuration configuration, List<ConfigurationFile> projectFiles)
        {
            var filesDictionary = new Dictionary<string, MigrationStartFileData>();
            if (projectFiles != null && projectFiles.Count > 0)
            {
                // Each block checks three things: the path property is non-empty, the export or
                // import platform uses it, and the matching authentication method is selected. A
                // certificate path left over from another method is therefore not sent.
                if (!string.IsNullOrEmpty(configuration.MicrosoftGraphPfxCertificatePathExport) && configuration.IsExchangeWsExport() &&
                    configuration.ExchangeWsAuthenticationMethodExport == ExchangeWSAuthenticationMethod.OAuthAppOnlyToken)
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.MicrosoftGraphPfxCertificatePathExport), false);
                }
                if (!string.IsNullOrEmpty(configuration.MicrosoftGraphPfxCertificatePath) && configuration.IsExchangeWsImport() &&
                    configuration.ExchangeWsAuthenticationMethod == ExchangeWSAuthenticationMethod.OAuthAppOnlyToken)
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.MicrosoftGraphPfxCertificatePath), false);
                }
                if (!string.IsNullOrEmpty(configuration.ExportGoogleCertificatePath) &&
                    (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration || configuration.MigrationPlatform == MigrationPlatformExport.GoogleFileExport) &&
                    configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.PrivateKey)
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.ExportGoogleCertificatePath), false);
                }
                if (!string.IsNullOrEmpty(configuration.ExportGoogleJsonPath) &&
                    (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration || configuration.MigrationPlatform == MigrationPlatformExport.GoogleFileExport) &&
                    configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.JsonKey)
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.ExportGoogleJsonPath), false);
                }
                if (!string.IsNullOrEmpty(configuration.ImportGoogleCertificatePath) &&
                    (configuration.MigrationPlatformImport == MigrationPlatformImport.Tenant2Tenant || configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps) &&
                    configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.PrivateKey)
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.ImportGoogleCertificatePath), false);
                }
                if (!string.IsNullOrEmpty(configuration.ImportGoogleJsonPath) &&
                    (configuration.MigrationPlatformImport == MigrationPlatformImport.Tenant2Tenant || configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps) &&
                    configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.JsonKey)
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.ImportGoogleJsonPath), false);
                }
                // Inside the cloud storage import branch, the key file chosen depends on the
                // authentication method. The encryption key file is added whenever its path is
                // set.
                if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
                {
                    if (!string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathImport) &&
                        configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.PrivateKey)
                    {
                        SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.GoogleCloudStoragePrivateKeyPathImport), false);
                    }
                    if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageJsonKeyPathImport) &&
                        configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.JsonKey)
                    {
                        SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.GoogleCloudStorageJsonKeyPathImport), false);
                    }
                    if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageEncryptionKeyPathImport))
                    {
                        SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.GoogleCloudStorageEncryptionKeyPathImport), false);
                    }
                }
                // Both the GoogleCloudStorage and GoogleCloudStorageFileExport export platforms
                // lead here. The disk-based overload below checks only GoogleCloudStorage.
                if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage ||
                    configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorageFileExport)
                {
                    if (!string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathExport) &&
                        configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.PrivateKey)
                    {
                        SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.GoogleCloudStoragePrivateKeyPathExport), false);
                    }
                    if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageJsonKeyPathExport) &&
                        configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.JsonKey)
                    {
                        SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.GoogleCloudStorageJsonKeyPathExport), false);
                    }
                    if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageDecryptionKeyPathExport))
                    {
                        SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.GoogleCloudStorageDecryptionKeyPathExport), false);
                    }
                }
                if (configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorage && !string.IsNullOrEmpty(configuration.AzureCloudStorageEncryptionKeyPathImport))
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.AzureCloudStorageEncryptionKeyPathImport), false);
                }
                if (configuration.MigrationPlatform == MigrationPlatformExport.AzureStorage && !string.IsNullOrEmpty(configuration.AzureCloudStorageDecryptionKeyPathExport))
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.AzureCloudStorageDecryptionKeyPathExport), false);
                }
                // DomainReplacementsFile and CustomImagePath are flagged with asFile true. Every
                // other entry in this method uses false.
                if (!string.IsNullOrEmpty(configuration.DomainReplacementsFile))
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.DomainReplacementsFile), true);
                }
                if (!string.IsNullOrEmpty(configuration.CustomImagePath))
                {
                    SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.CustomImagePath), true);
                }
                // JWTConfigurationFile is tried without checking its path. It is added whenever a
                // project file with that property name exists.
                SetFilesPropertyValue(filesDictionary, projectFiles, GetExpressionsPropertyInfo(v => v.JWTConfigurationFile), false);
            }
            return filesDictionary;
        }

        /// <summary>
        /// Project files are matched by Name against the property name. With duplicate names the
        /// first match wins, and a missing name is silently skipped. Assigning by key replaces any
        /// entry already stored under that name.
        /// </summary>
        private static void SetFilesPropertyValue(Dictionary<string, MigrationStartFileData> filesDictionary, List<ConfigurationFile> projectFiles, PropertyInfo pi, bool asFile)
        {
            if (projectFiles.Any(v => v.Name == pi.Name))
            {
                filesDictionary[pi.Name] = new MigrationStartFileData
                {
                    Data = projectFiles.First(v => v.Name == pi.Name).Data,
                    AsFile = asFile
                };
            }
        }

        /// <summary>
        /// Reads each referenced file from disk by its path and throws FileNotFoundException when a
        /// selected path does not exist. The conditions differ from the project-file overload: the
        /// two Microsoft Graph certificates are not tied to the OAuth method, and
        /// JWTConfigurationFile needs a non-empty path.
        /// </summary>
        public static Dictionary<string, MigrationStartFileData> GetConfigurationFiles(mireza.Migration.Core.Configuration configuration)
        {
            var filesDictionary = new Dictionary<string, MigrationStartFileData>();
            if (!string.IsNullOrEmpty(configuration.ExportGoogleCertificatePath))
            {
                // For GoogleFileExport the certificate is taken whatever the authentication
                // method. For GoogleAppsMigration it is taken only with PrivateKey.
                if ((configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration &&
                    configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.PrivateKey) ||
                    (configuration.MigrationPlatform == MigrationPlatformExport.GoogleFileExport))
                {
                    var pi = GetExpressionsPropertyInfo(v => v.ExportGoogleCertificatePath);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.ExportGoogleCertificatePath);
                }
            }
            if (!string.IsNullOrEmpty(configuration.ExportGoogleJsonPath) && configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration &&
                configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.JsonKey)
            {
                var pi = GetExpressionsPropertyInfo(v => v.ExportGoogleJsonPath);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.ExportGoogleJsonPath);
            }

            if (!string.IsNullOrEmpty(configuration.MicrosoftGraphPfxCertificatePathExport) && configuration.IsExchangeWsExport())
            {
                var pi = GetExpressionsPropertyInfo(v => v.MicrosoftGraphPfxCertificatePathExport);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.MicrosoftGraphPfxCertificatePathExport);
            }
            if (!string.IsNullOrEmpty(configuration.MicrosoftGraphPfxCertificatePath) && configuration.IsExchangeWsImport())
            {
                var pi = GetExpressionsPropertyInfo(v => v.MicrosoftGraphPfxCertificatePath);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.MicrosoftGraphPfxCertificatePath);
            }
            if (!string.IsNullOrEmpty(configuration.ImportGoogleCertificatePath))
            {
                if (configuration.MigrationPlatformImport == MigrationPlatformImport.Tenant2Tenant
                    || configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps)
                {
                    var pi = GetExpressionsPropertyInfo(v => v.ImportGoogleCertificatePath);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.ImportGoogleCertificatePath);
                }
            }
            // The JSON key is read only for the Tenant2Tenant import platform, not for GoogleApps,
            // even though the certificate block above accepts both.
            if (!string.IsNullOrEmpty(configuration.ImportGoogleJsonPath) && configuration.MigrationPlatformImport == MigrationPlatformImport.Tenant2Tenant &&
                configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.JsonKey)
            {
                var pi = GetExpressionsPropertyInfo(v => v.ImportGoogleJsonPath);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.ImportGoogleJsonPath);
            }
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleCloudStorage)
            {
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathImport) && configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.PrivateKey)
                {
                    var pi = GetExpressionsPropertyInfo(v => v.GoogleCloudStoragePrivateKeyPathImport);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.GoogleCloudStoragePrivateKeyPathImport);
                }
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageJsonKeyPathImport) && configuration.GoogleCloudStorageAuthenticationMethodImport == GoogleAuthenticationMethod.JsonKey)
                {
                    var pi = GetExpressionsPropertyInfo(v => v.GoogleCloudStorageJsonKeyPathImport);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.GoogleCloudStorageJsonKeyPathImport);
                }
                // This test has no authentication-method condition. A non-empty
                // GoogleCloudStoragePrivateKeyPathImport is therefore read whenever the import
                // platform is GoogleCloudStorage, and it replaces the entry the block above may
                // already have added.
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathImport))
                {
                    var pi = GetExpressionsPropertyInfo(v => v.GoogleCloudStoragePrivateKeyPathImport);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.GoogleCloudStoragePrivateKeyPathImport);
                }
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageEncryptionKeyPathImport))
                {
                    var pi = GetExpressionsPropertyInfo(v => v.GoogleCloudStorageEncryptionKeyPathImport);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.GoogleCloudStorageEncryptionKeyPathImport);
                }
            }
            // Only the GoogleCloudStorage export platform leads here, not the file-export variant.
            if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage)
            {
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStoragePrivateKeyPathExport) && configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.PrivateKey)
                {
                    var pi = GetExpressionsPropertyInfo(v => v.GoogleCloudStoragePrivateKeyPathExport);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.GoogleCloudStoragePrivateKeyPathExport);
                }
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageJsonKeyPathExport) && configuration.GoogleCloudStorageAuthenticationMethodExport == GoogleAuthenticationMethod.JsonKey)
                {
                    var pi = GetExpressionsPropertyInfo(v => v.GoogleCloudStorageJsonKeyPathExport);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.GoogleCloudStorageJsonKeyPathExport);
                }
                if (!string.IsNullOrEmpty(configuration.GoogleCloudStorageDecryptionKeyPathExport))
                {
                    var pi = GetExpressionsPropertyInfo(v => v.GoogleCloudStorageDecryptionKeyPathExport);
                    filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.GoogleCloudStorageDecryptionKeyPathExport);
                }
            }
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.AzureStorage && !string.IsNullOrEmpty(configuration.AzureCloudStorageEncryptionKeyPathImport))
            {
                var pi = GetExpressionsPropertyInfo(v => v.AzureCloudStorageEncryptionKeyPathImport);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.AzureCloudStorageEncryptionKeyPathImport);
            }
            if (configuration.MigrationPlatform == MigrationPlatformExport.AzureStorage && !string.IsNullOrEmpty(configuration.AzureCloudStorageDecryptionKeyPathExport))
            {
                var pi = GetExpressionsPropertyInfo(v => v.AzureCloudStorageDecryptionKeyPathExport);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.AzureCloudStorageDecryptionKeyPathExport);
            }
            if (!string.IsNullOrEmpty(configuration.DomainReplacementsFile))
            {
                var pi = GetExpressionsPropertyInfo(v => v.DomainReplacementsFile);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.DomainReplacementsFile, true);
            }
            if (!string.IsNullOrEmpty(configuration.CustomImagePath))
            {
                var pi = GetExpressionsPropertyInfo(v => v.CustomImagePath);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.CustomImagePath, true);
            }
            if (!string.IsNullOrEmpty(configuration.JWTConfigurationFile))
            {
                var pi = GetExpressionsPropertyInfo(v => v.JWTConfigurationFile);
                filesDictionary[pi.Name] = GetMigrationStartFileData(configuration.JWTConfigurationFile);
            }
            return filesDictionary;
        }

        /// <summary>
        /// Forces cloud storage and picks the folder. Desktop requests use the common application
        /// folder, and other requests use the customer's own root folder. InitStorageContext runs
        /// last so the context is built from the folder just assigned.
        /// </summary>
        public static void ConfigureStorage(mireza.Migration.Core.Configuration configuration, Guid customerId, bool isRequestForDesktop, IStorageLocationManager storageLocationManager)
        {
            configuration.StorageLocation = StorageLocation.Cloud;
            configuration.StorageLocationFolder = isRequestForDesktop ? storageLocationManager.GetCommonApplicationFolder() : storageLocationManager.GetCustomerRootFolder(customerId);
            configuration.InitStorageContext();
        }

        /// <summary>
        /// Loads the whole file into memory. It either returns a filled object or throws, so the
        /// result is never null despite the nullable return type.
        /// </summary>
        private static MigrationStartFileData? GetMigrationStartFileData(string path, bool asFile = false)
        {
            // The existence check turns a missing path into a FileNotFoundException whose message
            // is formatted with the path.
            if (!File.Exists(path))
                throw new FileNotFoundException(string.Format(d.gj(-801174869), path));

            var fileBytes = File.ReadAllBytes(path);
            return new MigrationStartFileData
            {
                Data = fileBytes,
                AsFile = asFile
            };
        }

        /// <summary>
        /// The lambda names the property in code, and the resulting PropertyInfo.Name is both the
        /// dictionary key and the name matched against project files. A renamed property therefore
        /// keeps both sides in step.
        /// </summary>
        private static PropertyInfo GetExpressionsPropertyInfo<T>(System.Linq.Expressions.Expression<Func<mireza.Migration.Core.Configuration, T>> selector)
        {
            return Helpers.GetExpressionsPropertyInfo(selector);
        }

        /// <summary>
        /// Uses reflection to collect the current values of public properties whose declared type
        /// can be assigned to IList&lt;T&gt;. For example, with T as string, both a
        /// List&lt;string&gt; property and a string[] property qualify, while an object-typed
        /// property holding a list does not. Getters that return null are skipped.
        /// </summary>
        private static IList<IList<T>> GetAllLists<T>(object o)
        {
            if (o == null)
                throw new ArgumentNullException(d.gj(-801174819));

            var type = o.GetType();
            var lists = new List<IList<T>>();

            foreach (PropertyInfo property in type.GetProperties())
            {
                if (typeof(IList<T>).IsAssignableFrom(property.PropertyType))
                {
                    var getMetod = property.GetGetMethod();
                    // Static getters and indexers, which take parameters, are left out because
                    // they cannot be invoked on the instance with no arguments.
                    if (!getMetod.IsStatic && getMetod.GetParameters().Length == 0)
                    {
                        var list = (IList<T>)getMetod.Invoke(o, null);
                        if (list is not null)
                            lists.Add(list);
                    }

                }
            }

            return lists;
        }

        /// <summary>
        /// Seeds the domain replacement list only when it is empty, so existing entries are never
        /// touched. A null configuration is ignored. The new item maps ExportDomain to ImportDomain
        /// on the export platforms listed below. On other platforms Name stays unset and only the
        /// import domain is filled in.
        /// </summary>
        public static void AutoFillFirstDomainReplacementItem(mireza.Migration.Core.Configuration? configuration)
        {
            if (configuration is null)
                return;

            if (configuration.DomainReplacements.Count == 0)
            {
                var firstDomainReplacementItem = new NameValueStringPair
                {
                    Value = configuration.ImportDomain
                };

                if (PlatformVersionHelper.IsExchangeWSExportPlatform(configuration.MigrationPlatform) ||
                    configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration ||
                    configuration.MigrationPlatform == MigrationPlatformExport.GoogleFileExport ||
                    configuration.MigrationPlatform == MigrationPlatformExport.AzureStorage ||
                    configuration.MigrationPlatform == MigrationPlatformExport.GoogleCloudStorage ||
                    configuration.MigrationPlatform == MigrationPlatformExport.AzureCloudStorageFileExport)
                {
                    firstDomainReplacementItem.Name = configuration.ExportDomain;
                }

                configuration.DomainReplacements.Add(firstDomainReplacementItem);
            }
        }

        /// <summary>
        /// Adds no members, so JSON maps directly onto the base configuration's properties. It
        /// serves as the concrete type the deserializer creates.
        /// </summary>
        public class ConfigurationWrapper : mireza.Migration.Core.Configuration
        {
        }
    }
}
