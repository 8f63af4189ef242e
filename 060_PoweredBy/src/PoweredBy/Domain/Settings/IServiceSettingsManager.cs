/*
 * Stores and reads service settings at three levels: a single primary set, a default secondary
 * set, and secondary sets keyed by machine name. Each write inserts the settings or updates them
 * if present, and ResetSecondaryIndividualSettings acts on the per-machine sets.
 */
namespace PoweredBy.Domain.Settings
{
    public interface IServiceSettingsManager
    {
        void InsertOrUpdatePrimarySettings(PrimaryServiceSettings serviceSettings);

        ServiceSettings<PrimaryServiceSettings> GetPrimarySettings();

        void InsertOrUpdateSecondaryDefaultSettings(SecondaryServiceSettings serviceSettings);

        ServiceSettings<SecondaryServiceSettings> GetSecondaryDefaultSettings();

        void InsertOrUpdateSecondarySettings(string machineName, SecondaryServiceSettings serviceSettings);

        ServiceSettings<SecondaryServiceSettings> GetSecondarySettings(string machineName);

        void ResetSecondaryIndividualSettings();
    }
}
