/*
 * Runs the connection check for the Azure cloud storage export side. It builds one storage service
 * with true as its second argument and registers a single critical action that calls
 * CheckStorageConnection.
 */
using mireza.Migration.Azure;
using mireza.Migration.Core;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;
public class AzureStorageExportTestConnection : BaseTestConnection
{
    public AzureStorageExportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580719623));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // Construction happens in GetActions, which Start calls before starting the worker thread.
        // A failure here therefore throws from Start rather than becoming a failed test row.
        AzureCloudStorageService service = new(configuration, true);
        List<TestAction> actions = new()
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
