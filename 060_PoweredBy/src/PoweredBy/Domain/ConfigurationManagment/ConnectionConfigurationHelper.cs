/*
 * Turns stored platform connections into migration Configuration objects and copies Configuration
 * values back into connection models. A connection row is loaded from the repository, its settings
 * are decrypted and deserialized into a model class chosen by connection type and platform id, and
 * then a reflection loop copies each model property to the Configuration property named by its
 * ConnectionConfigMapAttribute for that side. Every mapping pass shares one static
 * name-to-PropertyInfo dictionary of Configuration's properties, built on first use. The
 * two-connection merge layers the source and then the destination over any stored configuration,
 * then sets centralised logging, storage and folders. Test preparation builds a one-connection
 * configuration in a per-connection folder, empties and recreates that folder, then synchronizes
 * files into it.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Clients.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using mireza.Migration.Google;
using PoweredBy.Common;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.Common;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Interfaces;
using PoweredBy.DataAccess.Repositories.Interfaces;
using Database = PoweredBy.DataAccess.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PoweredBy.Domain.ConfigurationManagment
{
    /// <summary>
    /// Instance methods read connections through the injected repository, decryption and file
    /// services. The static methods work only on models and Configuration objects passed in, so
    /// they can run without an instance.
    /// </summary>
    public class ConnectionConfigurationHelper : IConnectionConfigurationHelper
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetLogger("ConnectionConfigurationHelper");
        /// <summary>
        /// Built once by GetConfigPropertyInfo and then reused by every instance and static method;
        /// keyed by Configuration property name.
        /// </summary>
        private static Dictionary<string, PropertyInfo> _configPropertyMap = null;

        private readonly IPlatformConnectionRepository _platformConnectionRepository;
        private readonly IPlatformConnectionFilesManager _platformConnectionFilesManager;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IConnectionEncryption _connectionEncryption;
        private readonly IStorageLocationManager _storageLocationManager;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public ConnectionConfigurationHelper(IPlatformConnectionFilesManager connectionFilesManager, IPlatformConnectionRepository connectionRepository,
            IConfigurationRepository configurationRepository, IConnectionEncryption connectionEncryption, IStorageLocationManager storageLocationManager)
        {
            _platformConnectionRepository = connectionRepository ?? throw new ArgumentNullException(nameof(connectionRepository));
            _platformConnectionFilesManager = connectionFilesManager ?? throw new ArgumentNullException(nameof(connectionFilesManager));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _connectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
            _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        }

        /// <summary>
        /// Builds a fresh Configuration from a single connection, with no stored configuration
        /// underneath. The optional key is passed through to settings decryption, and only the
        /// platform field for the connection's own side is set.
        /// </summary>
        public Configuration MergeConnectionToConfiguration(int connectionId, string key = null)
        {
            var connectionDetails = GetConnectionViewModelFromConnectionId(connectionId, key);
            // Only Source counts as the export side; every other connection type has its platform
            // id cast to the import enum below.
            bool BySource = connectionDetails.ConnectionType == PlatformConnectionType.Source;
            Configuration config = MapConnectionModelToConfig(connectionDetails, connectionDetails.ConnectionType);
            if (BySource)
            {
                config.MigrationPlatform = (MigrationPlatformExport)connectionDetails.Platform;
            }
            else
            {
                config.MigrationPlatformImport = (MigrationPlatformImport)connectionDetails.Platform;
            }

            return config;
        }

        public Configuration MergeConnectionsToConfiguration(int sourceConnectionId, int destinationConnectionId, Guid customerId, Guid configurationId)
        {
            ThrowIf.Argument.IsNull(customerId, nameof(customerId));
            ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));
            Configuration config;
            var sourceConnectionDetails = GetConnectionViewModelFromConnectionId(sourceConnectionId);
            var destinationConnectionDetails = GetConnectionViewModelFromConnectionId(destinationConnectionId);
            // The stored configuration is parsed only when it exists and has text; otherwise
            // loadedConfiguration stays null and the first mapping pass starts from a new
            // Configuration.
            var storedConfiguration = _configurationRepository.GetById(configurationId);
            Configuration loadedConfiguration = null;
            if (storedConfiguration != null && !string.IsNullOrEmpty(storedConfiguration.Configuration))
            {
                ConfigurationProvider.ConfigurationData configData = new ConfigurationProvider.ConfigurationData(storedConfiguration);
                loadedConfiguration = configData.Configuration;
            }

            // Order matters: the source is mapped onto the stored configuration, and the
            // destination is mapped onto that result. Where both models map to the same
            // Configuration property, the destination value wins. Mapped properties also overwrite
            // stored values, including with null, because MergePropertyIntoConfig copies values
            // without a null check.
            config = MapConnectionModelToConfig(sourceConnectionDetails, sourceConnectionDetails.ConnectionType, loadedConfiguration);
            config = MapConnectionModelToConfig(destinationConnectionDetails, destinationConnectionDetails.ConnectionType, config);
            // Both platform fields are set after mapping and come straight from the connection
            // rows, whatever the mapping passes wrote.
            config.MigrationPlatform = (MigrationPlatformExport)sourceConnectionDetails.Platform;
            config.MigrationPlatformImport = (MigrationPlatformImport)destinationConnectionDetails.Platform;
            config.ApplicationName = configurationId.ToString();
            // Recording both connection ids on the configuration ties the merged result back to
            // the rows it was built from.
            config.SourceConnectionId = sourceConnectionId;
            config.DestinationConnectionId = destinationConnectionId;
            config.Key = InstanceHelper.GetInstanceId();

            // The customer's first File-type connection, if any, decides centralised logging
            // below; other File connections are ignored.
            var connections = _platformConnectionRepository.GetByCustomerId(customerId);

            var mainConnection = connections.FirstOrDefault(c => c.ConnectionType == PlatformConnectionType.File);

            if (mainConnection != null)
            {
                // With a stored configuration, this branch can only switch centralised logging
                // off, never on. Example: stored value true and the File connection's TestStatus
                // is Failed gives false, and the warning below is logged. A stored value of false
                // stays false whatever the test status is.
                if (!string.IsNullOrEmpty(storedConfiguration?.Configuration))
                {
                    var previous = config.CentralisedLogging;

                    if (config.CentralisedLogging)
                    {
                        // The value read here is the one left by the stored configuration and the
                        // two mapping passes.
                        config.CentralisedLogging = mainConnection.TestStatus == PlatformConnectionStatus.Passed;

                        if (config.CentralisedLogging)
                        {
                            // Trace level is forced only when centralised logging stays on after
                            // the test-status check.
                            config.TraceLevel = DebugLevel.Trace;
                            Log.Trace("Configuration set to centralised logging. App settings need to be reloaded for new logging configuration to take effect.");
                        }
                    }

                    if (previous != config.CentralisedLogging)
                    {
                        Log.Warn("Configuration Centralised Logging value has been changed. Setting must be saved for change to be persisted.");
                    }
                }
                else
                {
                    // Without stored configuration text, the File connection's test result alone
                    // sets the flag: Passed gives true, and any other status gives false.
                    config.CentralisedLogging = mainConnection.TestStatus == PlatformConnectionStatus.Passed;
                }
            }
            else
            {
                // With no File connection, centralised logging is always off, whatever the stored
                // or mapped value was.
                config.CentralisedLogging = false;
            }

            // Storage is configured for the customer before the required folders are created for
            // this configuration.
            ConfigurationUtils.ConfigureStorage(config, customerId, false, _storageLocationManager);
            FolderStructure.CreateRequiredFolders(config, createSubFolder: true);
            return config;
        }

        /// <summary>
        /// Delegates file synchronization for the source and destination pair to the files manager,
        /// scoped to the configuration id.
        /// </summary>
        public void MergeConnectionFiles(int sourceConnectionId, int destinationConnectionId, Guid configurationId)
        {
            ThrowIf.Argument.IsNull(configurationId, nameof(configurationId));
            _platformConnectionFilesManager.SynchronizeConnectionFiles(sourceConnectionId, destinationConnectionId, configurationId);
        }

        /// <summary>
        /// Builds a single-connection configuration for a connection test. No decryption key is
        /// passed, so the default decryption applies. Folders are keyed by customer and connection
        /// rather than by a saved configuration.
        /// </summary>
        public Configuration PrepareConnectionToTest(int connectionId, Guid customerId)
        {
            var connectionDetails = GetConnectionViewModelFromConnectionId(connectionId);
            bool BySource = connectionDetails.ConnectionType == PlatformConnectionType.Source;
            Configuration config = MapConnectionModelToConfig(connectionDetails, connectionDetails.ConnectionType);
            string configurationId = $"{connectionId}";
            // Example: customer id c and connection 42 give an ApplicationName of "c/42" on a '/'
            // platform, so each connection gets its own test folder under its customer.
            config.ApplicationName = $"{customerId}{Path.DirectorySeparatorChar}{configurationId}";
            if (BySource)
            {
                config.MigrationPlatform = (MigrationPlatformExport)connectionDetails.Platform;
            }
            else
            {
                config.MigrationPlatformImport = (MigrationPlatformImport)connectionDetails.Platform;
            }
            
            // The storage context has to exist before the next step asks it for the application
            // folder path.
            config.InitStorageContext();

            // Clear out the Test folder.  Ensuring fresh state
            DeleteApplicationFolderSafely(config.StorageContext.GetApplicationFolder(config.ApplicationName));

            // The folder tree is recreated after the wipe, so synchronization writes into an empty
            // structure.
            FolderStructure.CreateRequiredFolders(config, createSubFolder: true);

            // The platform type passed is SourceOffice365 or DestinationOffice365, chosen only by
            // side and not by the connection's actual platform. The connection id string serves as
            // the configuration id.
            _platformConnectionFilesManager.SynchronizeConnectionFilesToTest(connectionId, config, customerId, configurationId, BySource ? PlatformType.SourceOffice365 : PlatformType.DestinationOffice365, InstanceHelper.GetInstanceId());
            return config;
        }

        /// <summary>
        /// This is the reverse of MergePropertyIntoConfig: it fills a connection model from a
        /// Configuration. It uses the same attribute lookup, keyed by the model's own
        /// ConnectionType. A mapped name must exist on Configuration, because the dictionary
        /// indexer throws for an unknown name.
        /// </summary>
        public static void MergeConfigurationToConnection(Configuration configuration, ConnectionsDetailsBase settings)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(settings, nameof(settings));

            var modelType = settings.GetType();
            // Get property.
            string propertyName;
            Dictionary<string, PropertyInfo> configProps = GetConfigPropertyInfo();

            foreach (var prop in modelType.GetProperties())
            {
                propertyName = GetConnectionConfigMapProperty(prop, settings.ConnectionType);
                // Properties with no map attribute for this side produce an empty name and are
                // left untouched.
                if (string.IsNullOrEmpty(propertyName))
                    continue;

                // Special case: these are List<string> in the configuration but NameValueStringPair lists in the connection
                if (propertyName == "HiddenFolders" || propertyName == "ServiceUrl")
                {
                    // Only a List<NameValueStringPair> model property takes the conversion; any
                    // other type with these names falls through to the plain copy below.
                    if (prop.PropertyType == typeof(List<NameValueStringPair>))
                    {
                        // Match the Configuration Property List<string> types
                        List<string> stringList = configProps[propertyName].GetValue(configuration, null) as List<string>;

                        // Convert the List<String> to List<NameValueStringPair>
                        List<NameValueStringPair> nameValuePairs = stringList?.Select(i => new NameValueStringPair { Name = i, Value = i }).ToList();

                        // Set the Connection Properties

                        prop.SetValue(settings, nameValuePairs);
                        // A null list in the configuration sets the model list to null here,
                        // unlike the plain copy below, which skips nulls.
                        continue;
                    }
                }

                // get Configuration value.
                var value = configProps[propertyName].GetValue(configuration, null);
                // The plain copy keeps existing model values when the configuration value is null,
                // and it skips properties without a public setter.
                if (value != null && prop.GetSetMethod() != null)
                {
                    prop.SetValue(settings, value);
                }
            }
        }

        /// <summary>
        /// Returns a blank model for the side and platform, choosing the platform enum the same way
        /// as GetConnectionViewModelFromJson. Any platform not listed for that side throws
        /// ConfigurationException instead of returning null.
        /// </summary>
        public static ConnectionsDetailsBase GetEmptyConnectionModelByType(PlatformConnectionType connectionType, int platformId)
        {
            if (connectionType == PlatformConnectionType.Source)
            {
                switch ((MigrationPlatformExport)platformId)
                {
                    case MigrationPlatformExport.Office365:
                        return new ConnectionDetailsOfficeModel();

                    case MigrationPlatformExport.SharePoint2013:
                    case MigrationPlatformExport.SharePoint2016:
                        var spModel = new ConnectionDetailsSharePointModel();
                        // The version is taken from the platform id: SharePoint2013 gives
                        // SharePoint2013, and SharePoint2016 gives SharePoint2016.
                        spModel.SelectedSharePointVersion =
                            (MigrationPlatformExport)platformId == MigrationPlatformExport.SharePoint2013
                                ? SharePointVersion.SharePoint2013
                                : (MigrationPlatformExport)platformId == MigrationPlatformExport.SharePoint2016
                                    ? SharePointVersion.SharePoint2016
                                    : SharePointVersion.SharePoint2019;
                        return spModel;
                        
                    case MigrationPlatformExport.GoogleAppsMigration:
                        return new ConnectionDetailsGoogleAppsModel();

                    case MigrationPlatformExport.AzureStorage:
                        return new ConnectionDetailsAzureStorageModel();

                    case MigrationPlatformExport.Box:
                        return new ConnectionDetailsBoxModel();

                    case MigrationPlatformExport.Dropbox:
                        return new ConnectionDetailsDropboxModel();

                    case MigrationPlatformExport.Exchange:
                        return new ConnectionDetailsExchangeModel();

                    case MigrationPlatformExport.HostedExchange:
                        return new ConnectionDetailsHostedExchangeModel();

                    case MigrationPlatformExport.FileSystem:
                        return new ConnectionDetailsFileSystemModel();

                    case MigrationPlatformExport.GoogleCloudStorage:
                        return new ConnectionDetailsGoogleCloudStorageModel();

                    case MigrationPlatformExport.GoogleTakeout:
                        return new ConnectionDetailsGoogleTakeoutModel();

                    case MigrationPlatformExport.GoogleVault:
                        return new ConnectionDetailsGoogleVaultModel();

                    case MigrationPlatformExport.Imap:
                        return new ConnectionDetailsImapModel();

                    case MigrationPlatformExport.MailArchive:
                        return new ConnectionDetailsMailArchiveModel();

                    case MigrationPlatformExport.Pst:
                        return new ConnectionDetailsPstArchiveModel();

                    case MigrationPlatformExport.Zimbra:
                        return new ConnectionDetailsZimbaModel();

                    case MigrationPlatformExport.AmazonStorage:
                        return new ConnectionDetailsAmazonStorageModel();

                    case MigrationPlatformExport.DummyPlatform:
                        return new ConnectionDetailsDummyPlatformModel();
                }
            }
            else
            {
                // Any connection type other than Source is resolved through the import enum.
                switch ((MigrationPlatformImport)platformId)
                {
                    case MigrationPlatformImport.ExchangeOnlineArchive:
                        return new ConnectionDetailsOfficeModel();

                    case MigrationPlatformImport.GoogleApps:
                        return new ConnectionDetailsGoogleAppsModel();

                    case MigrationPlatformImport.GoogleVault:
                        return new ConnectionDetailsGoogleVaultModel();

                    // On the import side, Office365 uses the Exchange model and
                    // ExchangeOnlineArchive uses the Office model.
                    case MigrationPlatformImport.Office365:
                        return new ConnectionDetailsExchangeModel();

                    case MigrationPlatformImport.AzureStorage:
                        return new ConnectionDetailsAzureStorageModel();

                    case MigrationPlatformImport.GoogleCloudStorage:
                        return new ConnectionDetailsGoogleCloudStorageModel();

                    case MigrationPlatformImport.AmazonStorage:
                        return new ConnectionDetailsAmazonStorageModel();

                }
            }
                    
            // Reached for every id not listed in the switch for the given side.
            throw new ConfigurationException($"Migration Platform with ID: {platformId} not configured for connection type: {connectionType}");
        }
        /// <summary>
        /// Deserializes decrypted settings JSON into the model class for the side and platform.
        /// Several platform ids share one model class, such as all SharePoint versions or all
        /// Exchange versions. An unlisted platform returns null rather than throwing, and
        /// GetConnectionViewModelFromConnectionId turns that null into an exception.
        /// </summary>
        public static ConnectionsDetailsBase GetConnectionViewModelFromJson(string json, PlatformConnectionType connectionType, int platformId)
        {
            if (connectionType == PlatformConnectionType.Source)
            {

                switch ((MigrationPlatformExport)platformId)
                {
                    case MigrationPlatformExport.Office365:
                        
                        return JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(json);

                    case MigrationPlatformExport.SharePoint2010:
                    case MigrationPlatformExport.SharePoint2013:
                    case MigrationPlatformExport.SharePoint2016:
                        return (JsonConvert.DeserializeObject<ConnectionDetailsSharePointModel>(json));

                    case MigrationPlatformExport.GoogleAppsMigration:
                        return JsonConvert.DeserializeObject<ConnectionDetailsGoogleAppsModel>(json);

                    case MigrationPlatformExport.AzureStorage:
                        return JsonConvert.DeserializeObject<ConnectionDetailsAzureStorageModel>(json);

                    case MigrationPlatformExport.Box:
                        return JsonConvert.DeserializeObject<ConnectionDetailsBoxModel>(json);

                    case MigrationPlatformExport.Dropbox:
                        return JsonConvert.DeserializeObject<ConnectionDetailsDropboxModel>(json);

                    case MigrationPlatformExport.Exchange:
                    // The Exchange connection page stores a source under its version's platform.
                    case MigrationPlatformExport.Exchange2007:
                    case MigrationPlatformExport.Exchange2010:
                    case MigrationPlatformExport.Exchange2013:
                    case MigrationPlatformExport.Exchange2016:
                        return JsonConvert.DeserializeObject<ConnectionDetailsExchangeModel>(json);

                    case MigrationPlatformExport.HostedExchange:
                        return JsonConvert.DeserializeObject<ConnectionDetailsHostedExchangeModel>(json);

                    case MigrationPlatformExport.FileSystem:
                        return JsonConvert.DeserializeObject<ConnectionDetailsFileSystemModel>(json);

                    case MigrationPlatformExport.GoogleCloudStorage:
                        return JsonConvert.DeserializeObject<ConnectionDetailsGoogleCloudStorageModel>(json);

                    case MigrationPlatformExport.GoogleTakeout:
                        return JsonConvert.DeserializeObject<ConnectionDetailsGoogleTakeoutModel>(json);

                    case MigrationPlatformExport.GoogleVault:
                        return JsonConvert.DeserializeObject<ConnectionDetailsGoogleVaultModel>(json);

                    case MigrationPlatformExport.Imap:
                        return JsonConvert.DeserializeObject<ConnectionDetailsImapModel>(json);

                    case MigrationPlatformExport.MailArchive:
                        return JsonConvert.DeserializeObject<ConnectionDetailsMailArchiveModel>(json);

                    case MigrationPlatformExport.Pst:
                        return JsonConvert.DeserializeObject<ConnectionDetailsPstArchiveModel>(json);

                    case MigrationPlatformExport.Zimbra:
                        return JsonConvert.DeserializeObject<ConnectionDetailsZimbaModel>(json);

                    case MigrationPlatformExport.AmazonStorage:
                        return JsonConvert.DeserializeObject<ConnectionDetailsAmazonStorageModel>(json);

                    case MigrationPlatformExport.DummyPlatform:
                        return JsonConvert.DeserializeObject<ConnectionDetailsDummyPlatformModel>(json);
                }
            }
            else
            {
                switch ((MigrationPlatformImport)platformId)
                {
                    case MigrationPlatformImport.ExchangeOnlineArchive:
                        return JsonConvert.DeserializeObject<ConnectionDetailsOfficeModel>(json);

                    case MigrationPlatformImport.GoogleApps:
                        return JsonConvert.DeserializeObject<ConnectionDetailsGoogleAppsModel>(json);

                    case MigrationPlatformImport.GoogleVault:
                        return JsonConvert.DeserializeObject<ConnectionDetailsGoogleVaultModel>(json);

                    case MigrationPlatformImport.Office365:
                    // The Exchange connection page stores a destination under its version's platform.
                    case MigrationPlatformImport.Exchange2007:
                    case MigrationPlatformImport.Exchange2010:
                    case MigrationPlatformImport.Exchange2013:
                    case MigrationPlatformImport.Exchange2016:
                        return JsonConvert.DeserializeObject<ConnectionDetailsExchangeModel>(json);

                    case MigrationPlatformImport.AzureStorage:
                        return JsonConvert.DeserializeObject<ConnectionDetailsAzureStorageModel>(json);

                    case MigrationPlatformImport.GoogleCloudStorage:
                        return JsonConvert.DeserializeObject<ConnectionDetailsGoogleCloudStorageModel>(json);

                    case MigrationPlatformImport.AmazonStorage:
                        return JsonConvert.DeserializeObject<ConnectionDetailsAmazonStorageModel>(json);
                }
            }

            // Null tells the caller that no model class is registered for this platform on this
            // side.
            return null;
        }

        /// <summary>
        /// Loads a connection row, decrypts its Settings with the optional key, and deserializes
        /// the result into the platform's model. A missing row or an unresolved model throws
        /// ConfigurationException.
        /// </summary>
        public ConnectionsDetailsBase GetConnectionViewModelFromConnectionId(int connectionId, string key = null)
        {
            var connection = _platformConnectionRepository.GetById(connectionId);
            
            if (connection == null)
            {
                throw new ConfigurationException($"PlatformConnection not found in DB with id: {connectionId}");
            }
            
            var details = GetConnectionViewModelFromJson(_connectionEncryption.Decrypt(connection.Settings, key), connection.ConnectionType, connection.Platform);

            if (details == null)
            {
                throw new ConfigurationException($"CreateModelFromJson failed for connection with Id: {connectionId}");
            }

            // Identity and status fields are overwritten from the database row, so the row wins
            // over whatever the settings JSON held for them.
            details.Id = connection.Id;
            details.BaseDomainName = connection.Domain;
            details.Name = connection.Name;
            details.Platform = connection.Platform;
            details.ConnectionType = connection.ConnectionType;
            details.TestStatus = connection.TestStatus;
            // A null Tags value becomes an empty string, so callers never receive null tags.
            details.Tags = connection.Tags ?? string.Empty;

            return details;
        }
        
        /// <summary>
        /// Copies one model property onto the Configuration property its map attribute names. An
        /// empty or unknown name fails the ContainsKey check and is skipped. Values are written
        /// even when null, which clears the Configuration property.
        /// </summary>
        private static void MergePropertyIntoConfig(object theObject, PlatformConnectionType connectionType, Dictionary<string, PropertyInfo> configProps, PropertyInfo propInfo, Configuration config)
        {
            string propertyName = GetConnectionConfigMapProperty(propInfo, connectionType);

            if (propertyName == "HiddenFolders" || propertyName == "ServiceUrl")
            {
                // Only a non-null list passes this type test. A null list falls through to the
                // plain copy, which sets the configuration list to null.
                if (propInfo.GetValue(theObject, null) is List<NameValueStringPair>)
                {
                    var configProp = configProps[propertyName];

                    // The Value of each pair is kept and the Name is dropped. Example:
                    // [{Name:"Inbox", Value:"X"}] becomes ["X"]. The reverse conversion sets Name
                    // and Value to the same string.
                    configProp.SetValue(config, (propInfo.GetValue(theObject, null) as List<NameValueStringPair>)?.Select(x => x.Value).ToList());
                
                    return;
                }
            }

            if (configProps.ContainsKey(propertyName))
            {
                configProps[propertyName].SetValue(config, propInfo.GetValue(theObject, null));
            }
        }
        /// <summary>
        /// Mutates and returns the passed Configuration when one is given, which lets
        /// MergeConnectionsToConfiguration chain two models onto one object. With null, it starts
        /// from a new Configuration.
        /// </summary>
        private Configuration MapConnectionModelToConfig(ConnectionsDetailsBase theObject, PlatformConnectionType connectionType, Configuration config = null)
        {
            Configuration connectionConfig;
            if (config != null)
            {
                connectionConfig = config;
            }
            else
            {
                connectionConfig = new Configuration();; 
            }
            
            var modelType = theObject.GetType();
            var configProps = GetConfigPropertyInfo();
            
            // The properties come from the model's runtime type, so subclass properties are
            // included.
            foreach (var prop in modelType.GetProperties())
            {
                MergePropertyIntoConfig(theObject, connectionType, configProps, prop, connectionConfig);
            }

            return connectionConfig;
        }
        /// <summary>
        /// Maps each public Configuration property name to its PropertyInfo. The map is built on
        /// the first call and returned unchanged on later calls.
        /// </summary>
        private static Dictionary<string, PropertyInfo> GetConfigPropertyInfo()
        {
            if (ConnectionConfigurationHelper._configPropertyMap == null)
            {
                ConnectionConfigurationHelper._configPropertyMap = typeof(mireza.Migration.Core.Configuration).GetProperties()
                    .ToDictionary(i => i.Name, i => i);
                
            }

            return ConnectionConfigurationHelper._configPropertyMap;
        }
        
        /// <summary>
        /// Returns the Configuration property name mapped for this side, or an empty string when no
        /// attribute matches or the matching attribute has no name. An exact type match takes
        /// priority over a same-side alias.
        /// </summary>
        private static string GetConnectionConfigMapProperty(PropertyInfo propInfo, PlatformConnectionType connectionType)
        {
            var attributes = propInfo.GetCustomAttributes(typeof(ConnectionConfigMapAttribute)).Cast<ConnectionConfigMapAttribute>().ToList();
            // Stored connections are a Source or a Destination; the models' maps name the same
            // sides Export/EXPORT and Import/IMPORT, read when no map names the stored type.
            var sameSide = connectionType == PlatformConnectionType.Source ? new[] { PlatformConnectionType.Export, PlatformConnectionType.EXPORT }
                : connectionType == PlatformConnectionType.Destination ? new[] { PlatformConnectionType.Import, PlatformConnectionType.IMPORT }
                : new PlatformConnectionType[0];
            // Example: a Source connection whose property carries only an Export-tagged map
            // resolves through the alias. For other connection types, such as File, sameSide is
            // empty, so only an exact match counts.
            var attribute = attributes.FirstOrDefault(a => a.PlatformConnectionType == connectionType)
                ?? attributes.FirstOrDefault(a => sameSide.Contains(a.PlatformConnectionType));

            return attribute != null && !string.IsNullOrEmpty(attribute.PropertyName)
                ? attribute.PropertyName
                : string.Empty;
        }

        /// <summary>
        /// A blank path or a missing directory does nothing. Any failure during the recursive
        /// delete is logged as a warning and not rethrown, so test preparation continues with
        /// whatever files remain.
        /// </summary>
        private static void DeleteApplicationFolderSafely(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive: true);
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Unable to fully delete application folder '{0}'. Ensure no files are in use before retrying synchronization.", path);
            }
        }
    }
}
