using PoweredBy.Common.Enums;
using PoweredBy.Common.Models.ServiceSettings;

namespace PoweredBy.Common.Interfaces
{
    /// <summary>
    /// Stored settings of the migration services, one row per setting type and machine. A null
    /// type or machine name matches every type or machine.
    /// </summary>
    public interface IServiceSettingsRepository
    {
        void InsertOrUpdate(ServiceSettingType serviceSettingType, string machineName, string settings);

        void Delete(ServiceSettingType? serviceSettingType, string machineName);

        ServiceSettingsEntry Get(ServiceSettingType? serviceSettingType, string machineName);

        IList<ServiceSettingsEntry> GetAll(ServiceSettingType? serviceSettingType, string machineName);
    }
}
