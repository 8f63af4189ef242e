/*
 * Empty class that defines no advanced Outlook export settings.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ConsumerOutlookExportAdvanced
    {
    }
}
