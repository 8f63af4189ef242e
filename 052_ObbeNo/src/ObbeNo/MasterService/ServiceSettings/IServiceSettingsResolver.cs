/*
 * Checks service settings and returns the primary settings, or a secondary's settings by machine
 * name.
 */
using PoweredBy.Domain.Settings;

namespace PoweredBy.MasterService.ServiceSettings;

public interface IServiceSettingsResolver
{
    void CheckServiceSettings();
    PrimaryServiceSettings GetPrimaryServiceSettings();
    SecondaryServiceSettings GetSecondaryServiceSettings(string machineName);
}
