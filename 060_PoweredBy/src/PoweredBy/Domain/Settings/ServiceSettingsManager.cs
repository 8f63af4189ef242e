/*
 * Saves primary, default secondary and per-machine secondary service settings through a
 * repository, serializing each payload to JSON first. Each write is keyed by a setting type, and
 * only the individual secondary kind carries a machine name. LocalizeSettings is the reverse step,
 * turning stored JSON back into a typed settings object, or default when nothing is stored.
 */
namespace PoweredBy.Domain.Settings
{
    using mireza.Common;
    using NLog;
    using PoweredBy.Common.Enums;
    using PoweredBy.Common.Interfaces;
    using System.Text.Json;

    public partial class ServiceSettingsManager : IServiceSettingsManager
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(ServiceSettingsManager));

        private readonly IServiceSettingsRepository serviceSettingsRepository;

        public ServiceSettingsManager(IServiceSettingsRepository serviceSettingsRepository)
        {
            this.serviceSettingsRepository = serviceSettingsRepository
                ?? throw new ArgumentNullException(nameof(serviceSettingsRepository));
        }

        public void InsertOrUpdatePrimarySettings(PrimaryServiceSettings serviceSettings)
        {
            ThrowIf.Argument.IsNull(serviceSettings, nameof(serviceSettings));

            // The machine name is null because primary settings are stored under their type alone,
            // not tied to one machine.
            serviceSettingsRepository.InsertOrUpdate(
                ServiceSettingType.PrimaryService,
                machineName: null,
                GeneralizeSettings(serviceSettings));

            logger.Info("Inserted/Updated primary service settings.");
        }

        public void InsertOrUpdateSecondaryDefaultSettings(SecondaryServiceSettings serviceSettings)
        {
            ThrowIf.Argument.IsNull(serviceSettings, nameof(serviceSettings));

            // Defaults are likewise stored without a machine name; per-machine values go under the
            // separate individual type.
            serviceSettingsRepository.InsertOrUpdate(
                ServiceSettingType.SecondaryServiceDefaults,
                machineName: null,
                GeneralizeSettings(serviceSettings));

            logger.Info("Inserted/Updated default secondary service settings.");
        }

        public void InsertOrUpdateSecondarySettings(string machineName, SecondaryServiceSettings serviceSettings)
        {
            // The machine name must be non-empty because it is the only thing telling one
            // machine's individual record from another's.
            ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));
            ThrowIf.Argument.IsNull(serviceSettings, nameof(serviceSettings));

            serviceSettingsRepository.InsertOrUpdate(
                ServiceSettingType.SecondaryServiceIndividual,
                machineName,
                GeneralizeSettings(serviceSettings));

            logger.Info("Inserted/Updated secondary service settings for machine {machineName}.", machineName);
        }

        public void ResetSecondaryIndividualSettings()
        {
            // Passes a null machine name for the individual type; which stored records that
            // removes is decided by the repository.
            serviceSettingsRepository.Delete(
                ServiceSettingType.SecondaryServiceIndividual,
                machineName: null);

            logger.Info("Reset secondary individual service settings.");
        }

        /// <summary>
        /// Serializes with default System.Text.Json options, so property names are written as
        /// declared on T; a null payload yields null rather than the JSON text "null".
        /// </summary>
        private string? GeneralizeSettings<T>(T serviceSettings) where T : IServiceSettings
        {
            if (serviceSettings != null)
            {
                return JsonSerializer.Serialize(serviceSettings);
            }

            return null;
        }

        /// <summary>
        /// Null or empty stored text yields default(T) instead of a deserialization error;
        /// otherwise the text must use the property names GeneralizeSettings wrote, since default
        /// options match names case-sensitively.
        /// </summary>
        private T? LocalizeSettings<T>(string settingsInDatabase) where T : IServiceSettings
        {
            if (string.IsNullOrEmpty(settingsInDatabase))
            {
                return default;
            }

            return JsonSerializer.Deserialize<T>(settingsInDatabase);
        }
    }
}
