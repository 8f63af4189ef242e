using Newtonsoft.Json;
using ObbeNo.Common.Models;
using ObbeNo.Domain.ZenroVoApi.Attributes;
using ObbeNo.Domain.Platforms;
using ObbeNo.Localization.Attributes;

namespace ObbeNo.Domain.ConfigurationModels
{
    /// <summary>
    /// Has no members; it only fills the advanced-settings type argument of the consumer export
    /// model.
    /// </summary>
    public class ConsumerPlatformExportAdvancedModel
    {
    }
}
