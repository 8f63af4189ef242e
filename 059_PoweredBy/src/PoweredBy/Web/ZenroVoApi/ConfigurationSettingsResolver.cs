/*
 * Converts a Configuration into source, destination and general settings views, and builds one
 * back from submitted settings. Each view comes from SettingsResolver.ExtractSettings, called with
 * a settings type and the AutoMapper mapper, which yields a main and an advanced settings object.
 * GetSettings copies their public properties into ExpandoObject dictionaries and nests the
 * advanced ones under "AdvancedSettings". BuildConfiguration goes the other way: it feeds platform
 * choices and settings into a SettingsResolver and returns that resolver's configuration, files
 * and errors. Validate runs data-annotation checks on the three main settings objects, and
 * ExtractBase64StringFiles loads stored files named by File attributes and returns them base64
 * encoded.
 */
namespace PoweredBy.Web.ZenroVoApi
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Dynamic;
    using System.Linq;
    using System.Reflection;
    using AutoMapper;
    using mireza.Common;
    using mireza.Migration.Core;
    using global::PoweredBy.Common.Enums;
    using global::PoweredBy.DataAccess.Repositories.Interfaces;
    using global::PoweredBy.Domain.ZenroVoApi.Attributes;
    using global::PoweredBy.Domain.Platforms;
    using global::PoweredBy.Localization;
    using NLog;
    using ValidationContext = System.ComponentModel.DataAnnotations.ValidationContext;
    using global::PoweredBy.Web.RFC7807;

    /// <summary>
    /// <inheritdoc cref="IConfigurationSettingsResolver"/>.
    /// </summary>
    public partial class ConfigurationSettingsResolver : IConfigurationSettingsResolver
    {
        /// <summary>
        /// Static logger shared by all instances; BuildConfiguration writes its failures here
        /// before rethrowing.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("PoweredBy.Web");

        /// <summary>
        /// Key - property name , Value PropertyInfo object.
        /// </summary>
        private IDictionary<string, PropertyInfo> allPropertiesNames;

        /// <summary>
        /// Used by GetBase64EncodedFileString to load stored file bytes by configuration id and
        /// file key.
        /// </summary>
        private IConfigurationFileRepository configurationFileRepository;
        private ILocalizationProvider localizationProvider;
        private readonly IMapper mapper;

        /// <summary>
        /// All three dependencies are required; a null argument throws ArgumentNullException.
        /// </summary>
        public ConfigurationSettingsResolver(IConfigurationFileRepository configurationFileRepository, ILocalizationProvider localizationProvider, IMapper mapper)
        {
            this.configurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
            this.localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));

            // Built once per instance from the public properties of Configuration, keyed by
            // property name.
            allPropertiesNames = typeof(Configuration)
                .GetProperties()
                .ToDictionary(e => e.Name, e => e);
            this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        /// <summary>
        /// Extracts the source main and advanced objects and flattens them through GetSettings;
        /// generateHelp is passed on to each AddSettings call.
        /// </summary>
        public object GetSourceSettings(Configuration configuration, bool generateHelp = false)
        {
            var boxingSettings = SettingsResolver.ExtractSettings(configuration, SettingsType.Source, mapper);
            return this.GetSettings(configuration, boxingSettings.MainSettings, boxingSettings.AdvancedSettings, SettingsType.Source, generateHelp);
        }

        /// <summary>
        /// Returns the extracted objects as they are, for callers that need the typed settings
        /// rather than the dynamic view.
        /// </summary>
        public BoxingSettings GetSourceBoxingSettings(Configuration configuration)
        {
            return SettingsResolver.ExtractSettings(configuration, SettingsType.Source, mapper);
        }

        public BoxingSettings GetDestinationBoxingSettings(Configuration configuration)
        {
            return SettingsResolver.ExtractSettings(configuration, SettingsType.Destination, mapper);
        }

        /// <summary>
        /// Same path as GetSourceSettings, but extracts with SettingsType.Destination.
        /// </summary>
        public object GetDestinationSettings(Configuration configuration, bool generateHelp = false)
        {
            var boxingSettings = SettingsResolver.ExtractSettings(configuration, SettingsType.Destination, mapper);
            return this.GetSettings(configuration, boxingSettings.MainSettings, boxingSettings.AdvancedSettings, SettingsType.Destination, generateHelp);
        }

        /// <summary>
        /// Same path again, with SettingsType.GeneralSettings.
        /// </summary>
        public object GetGeneralSettings(Configuration configuration, bool generateHelp = false)
        {
            var boxingSettings = SettingsResolver.ExtractSettings(configuration, SettingsType.GeneralSettings, mapper);
            return this.GetSettings(configuration, boxingSettings.MainSettings, boxingSettings.AdvancedSettings, SettingsType.GeneralSettings, generateHelp);
        }

        /// <summary>
        /// Gets settings based on <paramref name="settingsType"/>.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="mainSettings">Main paramater object.</param>
        /// <param name="advancedSettings">Advanced setting object.</param>
        /// <param name="settingsType">The settings type.</param>
        /// <param name="generateHelp">set true when you want attribute information to be converted.</param>
        /// <returns>dynamically generated object.</returns>
        private object GetSettings(
            Configuration configuration,
            object mainSettings,
            object advancedSettings,
            SettingsType settingsType,
            bool generateHelp)
        {
            // The main pass skips this property, so advanced values appear once, in their own
            // section; the same string is reused as the output key.
            var excludeAdvancedProperty = "AdvancedSettings"; // IConfigurationModel<T>.AdvancedSettings
            // mainSettings must not be null, because calling GetType on null throws.
            var mainPropertyInfos = mainSettings.GetType().GetProperties();
            // Typed as a dictionary so keys can be added by name; callers can also use the result
            // as a dynamic object whose members are those keys.
            IDictionary<string, object> settings = new ExpandoObject();

            foreach (var property in mainPropertyInfos)
            {
                //only add base 
                if (property.Name != excludeAdvancedProperty)
                {
                    // Every call writes into the same shared dictionary, reading values from
                    // mainSettings.
                    this.AddSettings(settings, property, mainSettings, configuration, settingsType, generateHelp);
                }
            }

            // Null when advancedSettings is null, so the check below skips the advanced section.
            var advancedPropertyInfos = advancedSettings?.GetType().GetProperties();

            //if advanced settings are not set ignore it.
            if (advancedSettings != null
                && advancedPropertyInfos.Count() != 0)
            {
                // Example: an advanced object with properties A and B gives
                // settings["AdvancedSettings"] holding A and B; if the advanced type has no public
                // properties, the key is not added at all.
                IDictionary<string, object> advancedSettingsSection = new ExpandoObject();

                foreach (var property in advancedPropertyInfos)
                {
                    // Advanced values go into the nested section, not the top-level dictionary.
                    this.AddSettings(advancedSettingsSection, property, advancedSettings, configuration, settingsType, generateHelp);
                }

                settings[excludeAdvancedProperty] = advancedSettingsSection;
            }

            return settings;
        }

        /// <summary>
        /// Returns an empty string when the repository finds no file or the file has no data; for
        /// example, stored bytes 1, 2, 3 give "AQID".
        /// </summary>
        private string GetBase64EncodedFileString(Guid configurationId, string totalKey)
        {
            var data = string.Empty;
            var binaryFile = this.configurationFileRepository.GetConfigurationFile(configurationId, totalKey);

            if (binaryFile != null && binaryFile.Data != null)
            {
                data = Convert.ToBase64String(binaryFile.Data);
            }

            return data;
        }

        /// <summary>
        /// A property is ignored if its IgnoreForPlatform attribute matches either the export
        /// platform or the import platform; a property without the attribute is never ignored.
        /// </summary>
        private bool IsSettingPropertyIgnored(Configuration configuration, PropertyInfo property)
        {
            bool ignore = false;

            var ignoreAttribute = SettingsResolver.ReadAttribute<IgnoreForPlatformAttribute>(property);

            if (ignoreAttribute != null)
            {
                ignore = ignoreAttribute.Ignore(configuration.MigrationPlatform) || ignoreAttribute.Ignore(configuration.MigrationPlatformImport);
            }

            return ignore;
        }

        /// <summary>
        /// Thin wrapper, so the local function in ExtractBase64StringFiles can read attributes
        /// through this instance.
        /// </summary>
        private IList<TAttribute> ReadAttributes<TAttribute>(PropertyInfo property)
        {
            return SettingsResolver.ReadAttributes<TAttribute>(property);
        }

        /// <summary>
        /// Build configuration.
        /// </summary>
        /// <param name="data">Data passed to build configuration.</param>
        /// <returns>
        /// <see cref="BuildConfigurationResult"/>.
        /// </returns>
        public BuildConfigurationResult BuildConfiguration(DynamicConfigurationParameters data)
        {
            // Created before the try so that the catch block can record the failure on it.
            var result = new BuildConfigurationResult();

            try
            {
                // The resolver starts from the caller's Configuration and ResolveMode, and
                // collects files and errors while it maps.
                var settingsResolver = new SettingsResolver(data.Configuration, data.ResolveMode, mapper);

                if (data.Source.HasValue)
                {
                    // The export platform is set on the configuration before MapSource runs, so
                    // mapping works against a configuration that already carries the platform.
                    settingsResolver.Configuration.MigrationPlatform = PlatformsConverter.MapMigrationPlatformExportBySourcePlatform(data.Source.Value);
                    // The dynamic cast makes the MapSource overload be chosen at run time from the
                    // actual type of SourceSettings; source settings are mapped whenever Source
                    // has a value, even if SourceSettings is null.
                    settingsResolver.MapSource(data.Source.Value, (dynamic)data.SourceSettings);
                }

                if (data.Destination.HasValue)
                {
                    // The import platform is set first, mirroring the source branch.
                    settingsResolver.Configuration.MigrationPlatformImport = PlatformsConverter.MapMigrationPlatformImportByDestinationPlatform(data.Destination.Value);
                    settingsResolver.MapDestination(data.Destination.Value, (dynamic)data.DestinationSettings);
                }

                // General settings need no platform and are mapped only when they are non-null.
                if ((dynamic)data.GeneralSettings != null)
                {
                    settingsResolver.MapGeneral((dynamic)data.GeneralSettings);
                }

                // The result takes the resolver's configuration, files and error list, so Success
                // reflects exactly the errors the resolver recorded.
                result.Configuration = settingsResolver.Configuration;
                result.ConfigurationFiles = settingsResolver.Files;

                result.Errors = settingsResolver.Errors;
            }
            catch (Exception ex)
            {
                logger.Error(ex, " BuildConfiguration failed");
                // The exception is rethrown after logging, so callers receive the exception and
                // not this result.
                result.Errors.Add(new ErrorDetail { Reason = ErrorReason.InternalError, Message = ex.Message });
                throw;
            }

            return result;
        }

        public IList<ValidationResult> Validate(Configuration configuration)
        {
            // One list collects the results of all three checks; for example, one failing property
            // in the source settings and one in the general settings give two entries.
            var messages = new List<ValidationResult>();

            {
                var settings = SettingsResolver.ExtractSettings(configuration, SettingsType.Source, mapper);
                // Passing true checks every validation attribute, not only Required; advanced
                // settings are not validated here.
                Validator.TryValidateObject(settings.MainSettings, new ValidationContext(settings.MainSettings), messages, true);
            }

            {
                var settings = SettingsResolver.ExtractSettings(configuration, SettingsType.Destination, mapper);
                Validator.TryValidateObject(settings.MainSettings, new ValidationContext(settings.MainSettings), messages, true);
            }

            {
                var settings = SettingsResolver.ExtractSettings(configuration, SettingsType.GeneralSettings, mapper);
                Validator.TryValidateObject(settings.MainSettings, new ValidationContext(settings.MainSettings), messages, true);
            }

            return messages;
        }

        public IDictionary<string, string> ExtractBase64StringFiles(Configuration configuration)
        {
            // Keys are file attribute names and values are the base64 file contents, or an empty
            // string when nothing is stored.
            var filesBase64Encoded = new Dictionary<string, string>();
            var source = SettingsResolver.ExtractSettings(configuration, SettingsType.Source, mapper);
            // Main and advanced objects are scanned for each of the three settings types, in the
            // order source, destination, general.
            Proceed(source.MainSettings, SettingsType.Source);
            Proceed(source.AdvancedSettings, SettingsType.Source);

            var destination = SettingsResolver.ExtractSettings(configuration, SettingsType.Destination, mapper);
            Proceed(destination.MainSettings, SettingsType.Destination);
            Proceed(destination.AdvancedSettings, SettingsType.Destination);

            var general = SettingsResolver.ExtractSettings(configuration, SettingsType.GeneralSettings, mapper);
            Proceed(general.MainSettings, SettingsType.GeneralSettings);
            Proceed(general.AdvancedSettings, SettingsType.GeneralSettings);

            // Local function that captures configuration and the output dictionary, so each call
            // adds to the same result.
            void Proceed(
                 object settings,
                 SettingsType settingsType)
            {
                var propertyInfos = settings.GetType().GetProperties();

                foreach (var property in propertyInfos)
                {
                    //if property is ignored do not build it 
                    if (this.IsSettingPropertyIgnored(configuration, property))
                    {
                        continue;
                    }

                    var fileAttributes = this.ReadAttributes<FileAttribute>(property);

                    if (fileAttributes != null)
                    {
                        // A property may carry several File attributes; only the first one whose
                        // SettingsType matches the current pass is used.
                        var fileAttribute = fileAttributes.FirstOrDefault(
                            e => e.SettingsType == settingsType);

                        if (fileAttribute != null)
                        {
                            // configuration.Id must be a GUID string, otherwise Guid.Parse throws.
                            var value = this.GetBase64EncodedFileString(Guid.Parse(configuration.Id), fileAttribute.Name);
                            // Add throws ArgumentException if the same file name is found twice
                            // across the scanned settings objects.
                            filesBase64Encoded.Add(fileAttribute.Name, value);
                        }
                    }
                }
            }

            return filesBase64Encoded;
        }
    }
}
