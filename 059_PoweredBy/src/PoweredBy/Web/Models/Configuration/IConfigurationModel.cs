using System.Web;

namespace PoweredBy.Web.Models.Configuration
{
    /// <summary>
    /// Advanced settings type is chosen per configuration model.
    /// </summary>
    public interface IConfigurationModel<TAdvancedModel>
    {
        TAdvancedModel AdvancedSettings { get; set; }
    }
}
