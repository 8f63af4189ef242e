/*
 * Empty class with no settings, used as the advanced-settings type of the consumer platform export
 * model.
 */
using Newtonsoft.Json;
using PoweredBy.Common.Models;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Platforms;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class ConsumerPlatformExportAdvancedModel
    {
    }
}
