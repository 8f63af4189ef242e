/*
 * Loads configurations from the database by id, keeps each one in an in-memory cache owned by the
 * instance, and uses reflection to copy values between the cached Configuration object and
 * caller-defined settings classes. Reads start at GetConfigurationData, which fills the cache on a
 * miss or when a refresh is forced. Every save path first changes the cached Configuration in
 * place and then calls SaveConfigurationInStorage, which serializes that same object and writes it
 * back with the current user's id. Overloads without an id use the configuration id from the user
 * info provider. Settings properties match Configuration properties by name, or by a
 * ConfigurationMap attribute, through one static property table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using mireza.Migration.Core;
using Newtonsoft.Json;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.Interfaces;
using ConfigurationData = PoweredBy.Domain.ConfigurationManagment.ConfigurationProvider.ConfigurationData; // one copy: ConfigurationProvider holds the class both providers return

namespace PoweredBy.Domain.ConfigurationManagment
{
    /// <summary>
    /// Each instance has its own cache, so a save through one instance leaves another instance's
    /// cached copy for the same id unchanged until forceCacheRefresh or DeleteConfigurationCache is
    /// used.
    /// </summary>
    public class SqlConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Supplies the configuration id for every overload without an explicit id, and the user id
        /// written with each save.
        /// </summary>
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IProjectRepository _projectRepository;
        private readonly IConfigurationRepository _configurationRepository;
        /// <summary>
        /// Keyed by configuration id; the save methods hand out and change the Configuration
        /// objects held here directly.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConfigurationData> _configurationCache = new ConcurrentDictionary<Guid, ConfigurationData>();
        private readonly IConfigurationFileRepository _configurationFileRepository;
        private static readonly Logger Logger = LogManager.GetLogger("SqlConfigurationProvider");
        /// <summary>
        /// Built on first use from Configuration's public properties and keyed by exact,
        /// case-sensitive property name; being static, it is shared by all instances.
        /// </summary>
        private static Dictionary<string, PropertyInfo> _configurationProperties;

        public SqlConfigurationProvider(
            IConfigurationRepository configurationRepository,
            IProjectRepository projectRepository,
            IUserInfoProvider userInfoProvider,
            IConfigurationFileRepository configurationFileRepository)
        {
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
        }

        #region IConfigurationProvider

        /// <summary>
        /// Reads the current id on every access, so it follows whatever configuration the user info
        /// provider reports at that moment.
        /// </summary>
        public Configuration Configuration => GetConfiguration(_userInfoProvider.ConfigurationId);

        public Configuration GetConfiguration(Guid id, bool forceCacheRefresh = false)
        {
            // An empty id gets a fresh default Configuration that touches neither the repository
            // nor the cache, so changes made to it are not kept.
            if (id == Guid.Empty)
            {
                return new Configuration();
            }
            return GetConfigurationData(id, forceCacheRefresh).Configuration;
        }

        public ConfigurationData GetConfigurationData(Guid id, bool forceCacheRefresh = false)
        {
            // A cache hit returns the same object as earlier calls; forceCacheRefresh reloads from
            // the repository and replaces the entry.
            if (forceCacheRefresh || !_configurationCache.TryGetValue(id, out var cachedData))
            {
                var entry = _configurationRepository.GetById(id);
                // A missing row throws and nothing is cached, so the next call for the same id
                // queries the repository again.
                if (entry == null)
                {
                    throw new InvalidOperationException($"No configuration found in database for id {id}");
                }

                cachedData = new ConfigurationData(entry);

                // ProjectName comes from the owning project's Domain value, not from the
                // configuration entry.
                var project = _projectRepository.GetById(entry.ProjectId);
                cachedData.ProjectName = project.Domain;

                // The entry is removed first so that a forced refresh can replace it, because
                // TryAdd never overwrites a key that is already present.
                _configurationCache.TryRemove(id, out _);
                _configurationCache.TryAdd(id, cachedData);
            }

            return cachedData;
        }

        /// <summary>
        /// These four properties call GetConfigurationData directly and skip GetConfiguration's
        /// empty-id shortcut, so an empty current id still reaches the repository.
        /// </summary>
        public Guid CurrentConfigurationId => GetConfigurationData(_userInfoProvider.ConfigurationId).ConfigurationId;

        public string CurrentConfigurationName => GetConfigurationData(_userInfoProvider.ConfigurationId).Name;

        public string CurrentProjectName => GetConfigurationData(_userInfoProvider.ConfigurationId).ProjectName;

        public Guid CurrentProjectId => GetConfigurationData(_userInfoProvider.ConfigurationId).ProjectId;

        public TSettings GetConfiguration<TSettings>() where TSettings : class
        {
            return GetConfiguration<TSettings>(_userInfoProvider.ConfigurationId);
        }

        public TSettings GetConfiguration<TSettings>(Guid id) where TSettings : class
        {
            // Activator.CreateInstance needs a public parameterless constructor on TSettings; the
            // new object is then filled from the configuration.
            TSettings result = Activator.CreateInstance(typeof(TSettings)) as TSettings;
            var configuration = GetConfiguration(id);

            MapConfigurationAndSettings(result, false, configuration);

            return result;
        }

        public TSettings GetConfiguration<TSettings>(Configuration configuration) where TSettings : class
        {
            // A null configuration falls back to the current user's configuration instead of
            // failing.
            if (configuration == null)
            {
                return GetConfiguration<TSettings>();
            }
            TSettings result = Activator.CreateInstance(typeof(TSettings)) as TSettings;
            MapConfigurationAndSettings(result, false, configuration);

            return result;
        }

        public void SaveConfiguration<TSettings>(TSettings settings) where TSettings : class
        {
            SaveConfiguration(settings, _userInfoProvider.ConfigurationId);
        }

        public void SaveConfiguration<TSettings>(TSettings settings, Guid id) where TSettings : class
        {
            var configuration = GetConfiguration(id);

            // Writes into the cached Configuration instance, which SaveConfigurationInStorage
            // serializes next; if storage fails, the cache already holds the new values.
            MapConfigurationAndSettings(settings, true, configuration);

            // Clears UserConfigurations on the same cached object before it is serialized, so both
            // the stored data and the cache lose those entries.
            GetConfiguration(id).UserConfigurations.Clear();
            SaveConfigurationInStorage(id);
        }

        public TValue GetConfigurationProperty<TValue>(string propertyName)
        {
            return GetConfigurationProperty<TValue>(propertyName, _userInfoProvider.ConfigurationId);
        }

        public TValue GetConfigurationProperty<TValue>(string propertyName, Guid id)
        {
            PropertyInfo info = GetPropertyInfoForName(propertyName);

            var configuration = GetConfiguration(id);

            // The cast unboxes the stored value, so TValue must match the property type exactly;
            // for example, reading an int property as long throws InvalidCastException.
            return (TValue)info.GetValue(configuration);
        }

        private PropertyInfo GetPropertyInfoForName(string propertyName)
        {
            var propertiesDictionary = GetConfigurationProperties();
            if (!propertiesDictionary.ContainsKey(propertyName))
            {
                Logger.Error("No configuration property found for {propertyName}", propertyName);
                // The lookup is case-sensitive, so a name with different casing lands here, is
                // logged and throws.
                throw new Exception(@"No configuration property found for " + propertyName);
            }
            return propertiesDictionary[propertyName];
        }

        public void SaveProperty<TValue>(TValue value, string propertyName)
        {
            SaveProperty(value, propertyName, _userInfoProvider.ConfigurationId);
        }

        public void SaveProperties(IDictionary<string, object> propertiesToSet, Guid id)
        {
            var configuration = GetConfiguration(id);
            // Each value is set on the cached Configuration before the single save at the end. A
            // bad name or type stops the loop with earlier values already applied and nothing
            // stored. An empty dictionary still writes the configuration back unchanged.
            foreach (KeyValuePair<string, object> propertyToSet in propertiesToSet)
            {
                PropertyInfo info = GetPropertyInfoForName(propertyToSet.Key);
                info.SetValue(configuration, propertyToSet.Value, null);
            }
            SaveConfigurationInStorage(id);
        }

        public void SaveProperty<TValue>(TValue value, string propertyName, Guid id)
        {
            PropertyInfo info = GetPropertyInfoForName(propertyName);

            info.SetValue(GetConfiguration(id), value, null);

            SaveConfigurationInStorage(id);
        }

        public void DeleteConfigurationCache(Guid id)
        {
            _configurationCache.TryRemove(id, out _);
        }

        private void SaveConfigurationInStorage(Guid id)
        {
            try
            {
                // Reads the cached entry again, so it serializes exactly the object the callers
                // just changed, and it uses the entry's own ConfigurationId for the update.
                var data = GetConfigurationData(id);
                _configurationRepository.UpdateConfigurationData(data.ConfigurationId,
                    ConfigurationUtils.SerializeConfiguration(data.Configuration, data.ConfigurationId), _userInfoProvider.CurrentUser.UserId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Configuration saving failed!");
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        private void MapConfigurationAndSettings(object settings, bool toConfiguration, Configuration configuration)
        {
            var type = settings.GetType();
            var configProperties = GetConfigurationProperties();

            // Walks every public property of the settings object's runtime type. A property marked
            // ComplexMapProperty is treated as a nested model, and its own properties are mapped
            // one level deep as if they sat on the outer object.
            foreach (PropertyInfo info in type.GetProperties())
            {
                if (info.GetCustomAttributes(typeof(ComplexMapPropertyAttribute)).FirstOrDefault() is ComplexMapPropertyAttribute)
                {
                    // get inner model
                    foreach (PropertyInfo inner in info.PropertyType.GetProperties())
                    {
                        // A null nested model is created and assigned back to the settings object,
                        // even when copying toward the configuration; it is non-null after the
                        // first inner property, so it is created at most once.
                        var innerModel = info.GetValue(settings, null);
                        if (innerModel == null)
                        {
                            innerModel = Activator.CreateInstance(info.PropertyType);
                            info.SetValue(settings, innerModel);
                        }

                        MapProperty(innerModel, toConfiguration, configProperties, inner, configuration);
                    }
                }
                else
                {
                    MapProperty(settings, toConfiguration, configProperties, info, configuration);
                }
            }
        }

        private void MapProperty(object settings, bool toConfiguration, Dictionary<string, PropertyInfo> configProperties, PropertyInfo info, Configuration configuration)
        {
            var mappingName = GetMappingName(info);
            // Unmatched names are logged as a warning and skipped, leaving both sides as they
            // were.
            if (!configProperties.ContainsKey(mappingName))
            {
                Logger.Warn("Configuration property not found: {mappingName}.", mappingName);
                return;
            }

            // SetValue throws ArgumentException when the two property types are not assignable,
            // which stops the whole mapping partway through.
            if (toConfiguration)
            {
                configProperties[mappingName].SetValue(configuration, info.GetValue(settings, null));
            }
            else
            {
                info.SetValue(settings, configProperties[mappingName].GetValue(configuration, null), null);
            }
        }

        public static string GetMappingName(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            // A ConfigurationMap attribute overrides the name; without one, a settings property
            // called PageSize maps to Configuration.PageSize.
            if (propertyInfo.GetCustomAttributes(typeof(ConfigurationMapAttribute)).FirstOrDefault() is
                ConfigurationMapAttribute attribute)
            {
                return attribute.PropertyName;
            }
            return propertyInfo.Name;
        }

        private static Dictionary<string, PropertyInfo> GetConfigurationProperties()
        {
            // The ??= operator builds the dictionary only while the field is null; later calls
            // reuse the same dictionary.
            return _configurationProperties ??= typeof(Configuration).GetProperties().ToDictionary(x => x.Name);
        }

        #endregion
    }
}
