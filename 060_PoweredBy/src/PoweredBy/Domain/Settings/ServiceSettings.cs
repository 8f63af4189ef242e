/*
 * Generic wrapper pairing one typed settings payload with its setting type and the machine it
 * belongs to.
 */
namespace PoweredBy.Domain.Settings
{
    using PoweredBy.Common.Enums;
    using PoweredBy.Common.Interfaces;

    public class ServiceSettings<T> where T : IServiceSettings
    {
        public ServiceSettingType ServiceSettingType { get; set; }

        public string MachineName { get; set; }

        public T Settings { get; set; }
    }
}
