/*
 * Empty class that defines no advanced Gmail export settings.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ConsumerGmailExportAdvanced
    {
    }
}
