/*
 * Empty advanced-settings model for consumer platform exports, with no properties.
 */
namespace PoweredBy.Web.Models.Configuration
{
    public class ConsumerPlatformExportAdvancedModel
    {
        public ConsumerPlatformExportAdvancedModel()
        {
        }
    }
}
