/*
 * Runs the connection check for the Azure cloud storage import side. It builds the storage service
 * with false as its second argument and registers one critical action that calls
 * CheckStorageConnection.
 */
using mireza.Migration.Core;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;
public class AzureStorageImportTestConnection : BaseTestConnection
{
    public AzureStorageImportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580720088));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // The type is written with its full namespace because only the Core migration namespace is
        // imported in this file.
        var service = new mireza.Migration.Azure.AzureCloudStorageService(configuration, false);
        var actions = new List<TestAction>
        {
            CreateAction(
                GetLocalizationResource(StringLoader.GetString(580720118)),
                () =>
                {
                    service.CheckStorageConnection();
                },
                GetLocalizationResource(StringLoader.GetString(580719748)),
                GetLocalizationResource(StringLoader.GetString(580719715)),
                true)
        };

        return actions;
    }
}
