/*
 * Empty class that defines no advanced Yahoo export settings.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ConsumerYahooExportAdvanced
    {
    }
}
