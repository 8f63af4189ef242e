/*
 * Runs the Google Cloud Storage import connection check. It clears the configuration's Google
 * token state, builds the storage service with false as its second argument, and registers one
 * critical action calling CheckStorageConnection.
 */
using mireza.Migration.Core;
using mireza.Migration.Google.CloudStorage;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;
public class GoogleCloudStorageImportTestConnection : BaseTestConnection
{
    public GoogleCloudStorageImportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580718859));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // The clear must come before the service is built, because the service is constructed from
        // this same configuration object.
        GoogleTokenHelper.Clear(configuration);
        GoogleCloudStorageService service = new(configuration, false);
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
