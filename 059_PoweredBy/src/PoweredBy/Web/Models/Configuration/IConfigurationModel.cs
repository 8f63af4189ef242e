using System.Web;

namespace PoweredBy.Web.Models.Configuration
{
    /// <summary>
    /// Advanced settings type is chosen per configuration model. The portal's models are the
    /// domain's configuration models too (PoweredBy.Domain.ConfigurationModels.IConfigurationModel,
    /// which declares AdvancedSettings), so the configuration controllers take either.
    /// </summary>
    public interface IConfigurationModel<TAdvancedModel> : PoweredBy.Domain.ConfigurationModels.IConfigurationModel<TAdvancedModel>
    {
    }
}
