/*
 * Runs the Google Cloud Storage export connection check. It clears the Google token state for the
 * configuration, builds the storage service with true as its second argument, and registers one
 * critical action calling CheckStorageConnection.
 */
using mireza.Migration.Core;
using mireza.Migration.Google.CloudStorage;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;

public class GoogleCloudStorageExportTestConnection : BaseTestConnection
{
    public GoogleCloudStorageExportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580718944));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // The clear runs each time the action list is built, before the service is constructed
        // from the same configuration.
        GoogleTokenHelper.Clear(configuration);
        GoogleCloudStorageService service = new(configuration, true);
        List<TestAction> actions = new()
        {
            CreateAction(
                GetLocalizationResource(StringLoader.GetString(580718936)),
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
