/*
 * Reads and writes migration configurations by id: whole, as raw data, as a typed settings class,
 * or one named property at a time. The forceCacheRefresh flag and DeleteConfigurationCache imply
 * cached reads that callers can bypass or drop.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ConfigurationManagment;
using System;
using System.Collections.Generic;

namespace PoweredBy.Domain.Interfaces
{
    public interface IConfigurationProvider
    {
        Configuration GetConfiguration(Guid id, bool forceCacheRefresh = false);
        ConfigurationProvider.ConfigurationData GetConfigurationData(Guid id, bool forceCacheRefresh = false);
        /// <summary>
        /// TSettings must be a reference type; the same class is passed to SaveConfiguration to
        /// write it back.
        /// </summary>
        TSettings GetConfiguration<TSettings>(Guid id) where TSettings : class;

        void SaveConfiguration<TSettings>(TSettings settings, Guid id) where TSettings : class;

        /// <summary>
        /// Takes an already loaded Configuration instead of an id, so no id is needed.
        /// </summary>
        TSettings GetConfiguration<TSettings>(Configuration configuration) where TSettings : class;

        TValue GetConfigurationProperty<TValue>(string propertyName, Guid id);

        void SaveProperty<TValue>(TValue value, string propertyName, Guid id);
        /// <summary>
        /// Sets several properties in one call, keyed by property name, with values typed as
        /// object.
        /// </summary>
        void SaveProperties(IDictionary<string, object> propertiesToSet, Guid id);
        void DeleteConfigurationCache(Guid id);

        /// <summary>
        /// The configuration the current user works on (IUserInfoProvider.ConfigurationId), with
        /// its id, name and project; the overloads without an id below read and write it.
        /// </summary>
        Configuration Configuration { get; }
        Guid CurrentConfigurationId { get; }
        string CurrentConfigurationName { get; }
        Guid CurrentProjectId { get; }
        string CurrentProjectName { get; }
        TSettings GetConfiguration<TSettings>() where TSettings : class;
        void SaveConfiguration<TSettings>(TSettings settings) where TSettings : class;
        TValue GetConfigurationProperty<TValue>(string propertyName);
        void SaveProperty<TValue>(TValue value, string propertyName);
    }
}
