namespace PoweredBy.Domain.Settings
{
    using mireza.Common;
    using PoweredBy.Common.Enums;

    /// <summary>
    /// Reading side: a missing record gives null, a record without settings text gives an instance
    /// whose Settings is null (callers then fall back to defaults).
    /// </summary>
    public partial class ServiceSettingsManager
    {
        public ServiceSettings<PrimaryServiceSettings> GetPrimarySettings()
        {
            return Read<PrimaryServiceSettings>(ServiceSettingType.PrimaryService, machineName: null);
        }

        public ServiceSettings<SecondaryServiceSettings> GetSecondaryDefaultSettings()
        {
            return Read<SecondaryServiceSettings>(ServiceSettingType.SecondaryServiceDefaults, machineName: null);
        }

        public ServiceSettings<SecondaryServiceSettings> GetSecondarySettings(string machineName)
        {
            ThrowIf.Argument.IsEmpty(machineName, nameof(machineName));

            return Read<SecondaryServiceSettings>(ServiceSettingType.SecondaryServiceIndividual, machineName);
        }

        private ServiceSettings<T> Read<T>(ServiceSettingType serviceSettingType, string machineName) where T : IServiceSettings
        {
            var entry = serviceSettingsRepository.Get(serviceSettingType, machineName);
            if (entry == null)
            {
                return null;
            }

            return new ServiceSettings<T>
            {
                ServiceSettingType = entry.ServiceSettingType,
                MachineName = entry.MachineName,
                Settings = LocalizeSettings<T>(entry.Settings)
            };
        }
    }
}
