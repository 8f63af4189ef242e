/*
 * Contract for configuration models that expose a settable advanced-settings object.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    public interface IConfigurationModel<TAdvancedModel>
    {
        TAdvancedModel AdvancedSettings { get; set; }
    }
}
