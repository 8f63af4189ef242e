/*
 * Runs the connection check for the Amazon cloud storage export side. It builds one storage
 * service from the configuration and wraps its CheckStorageConnection call in a single critical
 * action, which the base class runs and records.
 */
using mireza.Migration.Amazon;
using mireza.Migration.Core;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;
public class AmazonStorageExportTestConnection : BaseTestConnection
{
    public AmazonStorageExportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580719841));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // The second constructor argument is true here and false in the import variant. The
        // service is built while the action list is made, so an exception from this constructor
        // comes out of Start instead of being recorded as an action result.
        AmazonCloudStorageService service = new(configuration, true);
        List<TestAction> actions = new()
        {
            CreateAction(
                GetLocalizationResource(StringLoader.GetString(580719827)),
                () =>
                {
                    service.CheckStorageConnection();
                },
                GetLocalizationResource(StringLoader.GetString(580719748)), GetLocalizationResource(StringLoader.GetString(580719715)), true)
        };

        return actions;
    }
}
