/*
 * Serves stored configurations by id, keeps each one in a cache with the time it was cached, and
 * copies values between the Configuration object and any settings class by reflection. Reads go
 * through GetConfigurationData, which fetches the stored entry from the repository on each call
 * and compares its ChangedOn with the cached time; it reloads when the cache entry is missing,
 * stale or a refresh is forced. Typed settings are matched to Configuration properties by name or
 * by ConfigurationMapAttribute. Saving writes values into the Configuration returned for the id
 * and then serializes the Configuration that GetConfigurationData returns for that id back through
 * the repository. Overloads without an id use the current user's ConfigurationId.
 */
using System.Collections;
using System.Reflection;
using PoweredBy.Domain.Attributes;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IProjectRepository _projectRepository;
        private readonly IConfigurationRepository _configurationRepository;
        private readonly ICacheProvider _configurationCacheProvider;
        /// <summary>
        /// Lifetime in seconds handed to the cache as an absolute expiry in
        /// LoadConfigurationDataIntoCache; it is static, so all instances share it.
        /// </summary>
        private static int _configurationCacheDurationSeconds = 10;

        /// <summary>
        /// Each stored dependency is checked and throws ArgumentNullException when null.
        /// </summary>
        public ConfigurationProvider(IConfigurationRepository configurationRepository,
            IProjectRepository projectRepository, IUserInfoProvider userInfoProvider,
            IConfigurationFileRepository configurationFileRepository, ICacheProvider configurationCacheProvider)
        {
            _configurationRepository = configurationRepository ??
                                       throw new ArgumentNullException(nameof(configurationRepository));
            _projectRepository =
                projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _configurationCacheProvider = configurationCacheProvider ?? throw new ArgumentNullException(nameof(configurationCacheProvider));
        }

        #region Properties

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Map of Configuration's public property names to their PropertyInfo, built once by
        /// GetProperties and shared by all instances; lookups in it are case-sensitive.
        /// </summary>
        private static Dictionary<string, PropertyInfo>? _properties;

        #endregion

        #region Interface Implementation

        // The current user's configuration: the one IUserInfoProvider.ConfigurationId names.
        public Configuration Configuration => GetConfiguration(_userInfoProvider.ConfigurationId);

        /// <summary>
        /// Each of these properties makes a full GetConfigurationData call, including a repository
        /// lookup, so reading several of them repeats that work.
        /// </summary>
        public Guid CurrentConfigurationId => GetConfigurationData(_userInfoProvider.ConfigurationId).ConfigurationId;

        public string CurrentConfigurationName => GetConfigurationData(_userInfoProvider.ConfigurationId).Name;

        public Guid CurrentProjectId => GetConfigurationData(_userInfoProvider.ConfigurationId).ProjectId;

        /// <summary>
        /// ProjectName is filled from the project's Domain when the data is loaded into the cache.
        /// </summary>
        public string CurrentProjectName => GetConfigurationData(_userInfoProvider.ConfigurationId).ProjectName!;

        public TSettings GetConfiguration<TSettings>() where TSettings : class => GetConfiguration<TSettings>(_userInfoProvider.ConfigurationId);

        public void SaveConfiguration<TSettings>(TSettings settings) where TSettings : class => SaveConfiguration(settings, _userInfoProvider.ConfigurationId);

        public TValue GetConfigurationProperty<TValue>(string propertyName) => GetConfigurationProperty<TValue>(propertyName, _userInfoProvider.ConfigurationId);

        public void SaveProperty<TValue>(TValue value, string propertyName) => SaveProperty(value, propertyName, _userInfoProvider.ConfigurationId);

        public Configuration GetConfiguration(Guid id, bool forceCacheRefresh = false)
        {
            // An empty id gives a fresh default Configuration instead of the exception
            // GetConfigurationData would throw; that object is neither cached nor saved.
            if (id == Guid.Empty)
            {
                return new Configuration();
            }

            var configurationData = GetConfigurationData(id, forceCacheRefresh);

            return configurationData.Configuration!;
        }

        /// <summary>
        ///     Returns a database-friendly wrapper to the configuration data to allow the database to
        ///     save the configuration ID and project ID. 
        /// </summary>
        public ConfigurationData GetConfigurationData(Guid id, bool forceCacheRefresh = false)
        {
            ThrowIf.Argument.IsEmpty(id);

            var cacheKey = GetConfigurationCacheKey(id);
            // The entry is read on every call, even on a cache hit, because its ChangedOn decides
            // freshness; an unknown id throws InvalidOperationException here before the cache is
            // consulted.
            var configurationEntry = GetConfigurationEntry(id);

            if (forceCacheRefresh)
            {
                return LoadConfigurationDataIntoCache(id, cacheKey, configurationEntry);
            }

            var entry = _configurationCacheProvider.Get<ConfigurationDataCacheEntry>(cacheKey);

            if (entry == null)
            {
                return LoadConfigurationDataIntoCache(id, cacheKey, configurationEntry);
            }

            // Example: data cached at t=5s and entry changed at t=7s gives 5 < 7, so it reloads;
            // equal times count as fresh.
            if (entry.CachedAtUtc < configurationEntry.ChangedOn)
            {
                // Cache was cleared or invalidated since data was cached
                return LoadConfigurationDataIntoCache(id, cacheKey, configurationEntry);
            }

            // Data is still valid
            return entry.ConfigurationData;
        }

        public TSettings GetConfiguration<TSettings>(Guid id) where TSettings : class
        {
            ThrowIf.Argument.IsEmpty(id);

            // Activator.CreateInstance needs a public parameterless constructor on TSettings and
            // throws MissingMethodException otherwise.
            TSettings settings = (Activator.CreateInstance(typeof(TSettings)) as TSettings)!;
            Configuration configuration = GetConfiguration(id);
            // False selects the outgoing direction: configuration values are copied into the new
            // settings object.
            PopulateSettings(settings, false, configuration);

            return settings;
        }

        /// <summary>
        /// Works only on the given object, with no cache or repository access.
        /// </summary>
        public TSettings GetConfiguration<TSettings>(Configuration configuration)
            where TSettings : class
        {
            ThrowIf.Argument.IsNull(configuration);

            TSettings settings = (Activator.CreateInstance(typeof(TSettings)) as TSettings)!;
            PopulateSettings(settings, false, configuration);

            return settings;
        }

        public void SaveConfiguration<TSettings>(TSettings settings, Guid id) where TSettings : class
        {
            ThrowIf.Argument.IsNull(settings);
            ThrowIf.Argument.IsEmpty(id);

            // Make sure our configuration exists before we populate it
            Configuration configuration = GetConfiguration(id);

            // True copies from settings into the configuration; null-valued settings properties
            // are skipped, so they leave the stored value unchanged.
            PopulateSettings(settings, true, configuration);
            
            // Clear all configuration under the USERS folder
            GetConfiguration(id).UserConfigurations.Clear();
            
            SaveConfiguration(id);
        }

        public TValue GetConfigurationProperty<TValue>(string propertyName, Guid id)
        {
            ThrowIf.Argument.IsEmpty(propertyName);
            ThrowIf.Argument.IsEmpty(id);

            PropertyInfo propertyInfo = GetPropertyInfo(propertyName);
            // The cast throws InvalidCastException when TValue does not match the property type,
            // and a null value unboxed to a value-type TValue throws NullReferenceException.
            return (TValue)propertyInfo.GetValue(GetConfiguration(id))!;
        }

        private PropertyInfo GetPropertyInfo(string propertyName)
        {
            Dictionary<string, PropertyInfo> properties = GetProperties();

            // An unknown name is logged and then thrown as a plain Exception, so callers cannot
            // tell it from other failures by type.
            if (!properties.ContainsKey(propertyName))
            {
                Log.Error("Configuration contains no property named {0}", propertyName);
                throw new Exception("Configuration contains no property named " + propertyName);
            }

            return properties[propertyName];
        }

        /// <summary>
        /// Unlike PopulateProperty, a null value is written as is; SetValue throws
        /// ArgumentException when the value's type does not fit the property.
        /// </summary>
        public void SaveProperty<TValue>(TValue? value, string propertyName, Guid id)
        {
            ThrowIf.Argument.IsEmpty(propertyName);
            ThrowIf.Argument.IsEmpty(id);

            PropertyInfo propertyInfo = GetPropertyInfo(propertyName);
            propertyInfo.SetValue(GetConfiguration(id), value);

            SaveConfiguration(id);
        }

        public void SaveProperties(IDictionary<string, object?> propertiesToSet, Guid id)
        {
            ThrowIf.Argument.IsEmpty(propertiesToSet, nameof(propertiesToSet));
            ThrowIf.Argument.IsEmpty(id);

            Configuration configuration = GetConfiguration(id);

            // Keys are resolved one at a time, so an unknown key throws midway, after earlier
            // values were set on the configuration object but before anything is saved.
            foreach (KeyValuePair<string, object?> keyValuePair in propertiesToSet)
            {
                PropertyInfo propertyInfo = GetPropertyInfo(keyValuePair.Key);
                propertyInfo.SetValue(configuration, keyValuePair.Value);
            }

            SaveConfiguration(id);
        }

        /// <summary>
        /// Removing the entry makes the next GetConfigurationData call reload from the repository.
        /// </summary>
        public void DeleteConfigurationCache(Guid id)
        {
            ThrowIf.Argument.IsEmpty(id);

            string cacheKey = GetConfigurationCacheKey(id);
            _configurationCacheProvider.Remove(cacheKey);
        }

        #endregion

        #region Private Methods

        private void SaveConfiguration(Guid id)
        {
            try
            {
                // Re-fetches the data, including a repository lookup, and records the current
                // user's id with the serialized update.
                var data = GetConfigurationData(id);
                _configurationRepository.UpdateConfigurationData(data.ConfigurationId, ConfigurationUtils.SerializeConfiguration(data.Configuration!, data.ConfigurationId), _userInfoProvider.CurrentUser.UserId);
            }
            catch (Exception e)
            {
                // Failures from the lookup or the update are logged and rethrown with their
                // original stack trace.
                Log.Error(e, "Failed to write configuration to file");
                throw;
            }
        }

        private void PopulateSettings(object settings, bool isIncomingData, Configuration configuration)
        {
            Type thisType = settings.GetType();
            Dictionary<string, PropertyInfo> properties = GetProperties();

            // Walks every public property of the settings type; each is mapped on its own, so
            // unmatched ones only log a warning.
            foreach (PropertyInfo propertyInfo in thisType.GetProperties())
            {
                PopulateProperty(settings, isIncomingData, properties, propertyInfo, configuration);
            }
        }

        private void PopulateProperty(object settings, bool isIncomingData,
            Dictionary<string, PropertyInfo> configurationProperties,
            PropertyInfo settingsClassProperty,
            Configuration configuration)
        {
            var configurationPropertyName = GetConfigurationPropertyName(settingsClassProperty);

            // there isn't a corresponding configuration property, so skip it
            if (!configurationProperties.ContainsKey(configurationPropertyName))
            {
                Log.Warn("The configuration object doesn't contain a property named {0}", configurationPropertyName);
                return;
            }

            if (isIncomingData)
            {
                // Value-type properties never read as null here, so they are always copied,
                // default values included.
                if (settingsClassProperty.GetValue(settings) == null)
                {
                    Log.Warn("Ignoring null-value property {0}", configurationPropertyName);
                    return;
                }

                configurationProperties[configurationPropertyName]
                    .SetValue(configuration, settingsClassProperty.GetValue(settings));
                return;
            }

            // Throws ArgumentException when the settings property has no setter or its type
            // differs from the configuration property.
            settingsClassProperty.SetValue(settings,
                configurationProperties[configurationPropertyName]
                    .GetValue(configuration));
        }

        private static string GetConfigurationPropertyName(PropertyInfo settingsClassProperty)
        {
            if (settingsClassProperty == null)
                throw new ArgumentNullException(nameof(settingsClassProperty));

            // Only the first ConfigurationMapAttribute is used; without one the settings
            // property's own name is the lookup key.
            var attribute = settingsClassProperty.GetCustomAttributes(typeof(ConfigurationMapAttribute))
                .FirstOrDefault() as ConfigurationMapAttribute;

            if (attribute != null)
            {
                return attribute.PropertyName;
            }

            return settingsClassProperty.Name;
        }

        private static Dictionary<string, PropertyInfo> GetProperties()
        {
            // Built on the first call and reused afterwards.
            return _properties ??= typeof(Configuration).GetProperties().ToDictionary(p => p.Name);
        }

        /// <summary>
        /// Each configuration id gets its own key under the configuration cache name.
        /// </summary>
        private string GetConfigurationCacheKey(Guid id) => $"{CacheNames.Configuration}.{id}";

        /// <summary>
        /// Loads the configuration from the database and caches it.
        /// </summary>
        private ConfigurationData LoadConfigurationDataIntoCache(
            Guid id,
            string cacheKey,
            ConfigurationEntry configurationEntry)
        {
            // A missing project throws DatabaseException, and nothing is cached in that case.
            var project = _projectRepository.GetById(configurationEntry.ProjectId) ?? throw new DatabaseException();

            // Load from database
            ConfigurationData data = new ConfigurationData(configurationEntry) { ProjectName = project.Domain };

            // CachedAtUtc is compared with ChangedOn in GetConfigurationData, while the expiry
            // drops the entry after the configured seconds even when nothing changed.
            _configurationCacheProvider.Add(cacheKey, new ConfigurationDataCacheEntry
            {
                ConfigurationData = data,
                CachedAtUtc = DateTime.UtcNow
            }, DateTime.UtcNow.AddSeconds(_configurationCacheDurationSeconds));

            return data;
        }

        private ConfigurationEntry GetConfigurationEntry(Guid id)
        {
            var configurationEntry = _configurationRepository.GetById(id);

            if (configurationEntry == null)
            {
                throw new InvalidOperationException($"Configuration with ID {id} not found.");
            }

            return configurationEntry;
        }
        #endregion

        /// <summary>
        /// Holds the deserialized Configuration together with its ids and names; deserialization
        /// happens once, in the constructor.
        /// </summary>
        public class ConfigurationData
        {
            public ConfigurationData(ConfigurationEntry entry)
            {
                if (entry == null)
                {
                    throw new ArgumentNullException(nameof(entry));
                }

                Configuration = ConfigurationUtils.DeserializeConfiguration(entry.Configuration, entry.Id, true);
                Name = entry.Name;
                ConfigurationId = entry.Id;
                ProjectId = entry.ProjectId;
            }
            
            public Configuration? Configuration { get; set; }

            public string Name { get; set; }

            public Guid ConfigurationId { get; set;  }

            public Guid ProjectId { get; set; }

            public string? ProjectName { get; set; }
        }

        /// <summary>
        /// Pairs loaded data with the UTC time it was cached, which GetConfigurationData uses to
        /// detect later changes.
        /// </summary>
        public class ConfigurationDataCacheEntry
        {
            public required ConfigurationData ConfigurationData { get; set; }

            public DateTime CachedAtUtc { get; set; }
        }
    }
}
