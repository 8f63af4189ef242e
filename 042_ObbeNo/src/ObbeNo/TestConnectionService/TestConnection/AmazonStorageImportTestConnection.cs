/*
 * Runs the connection check for the Amazon cloud storage import side. It builds the storage
 * service with false as its second argument and exposes one critical action that calls
 * CheckStorageConnection.
 */
using mireza.Migration.Amazon;
using mireza.Migration.Core;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;
public class AmazonStorageImportTestConnection : BaseTestConnection
{
    public AmazonStorageImportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580719701));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // Built once, before any action runs. The lambda below captures this instance, so the
        // check uses the service exactly as configured at this point.
        AmazonCloudStorageService service = new(configuration, false);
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
