/*
 * Runs the Box export connection checks. One user exporter built from the configuration is shared
 * by three critical actions, run in order: initialising tests for the configured test user,
 * testing users, and reading folders and files.
 */
using PoweredBy.Localization;
using mireza.Migration.Box;
using mireza.Migration.Core;

namespace PoweredBy.TestConnectionService.TestConnection;

public class BoxTestConnection : BaseTestConnection
{
    private readonly int _platformConnectionId;

    public BoxTestConnection(ITestConnectionDependencies dependencies, int platformConnectionId)
        : base(dependencies)
    {
        _platformConnectionId = platformConnectionId;
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580720252));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // All three actions capture this single exporter, so they act on the same instance in
        // sequence.
        var userExporter = new BoxUserExporter(configuration);

        List<TestAction> actions = new()
        {
            CreateAction(
                GetLocalizationResource(StringLoader.GetString(580720220)), 
                () =>
                {
                    // This action uses the short CreateAction overload, so it shows the default
                    // failed and success texts. Being critical, a failure here stops the two later
                    // checks.
                    userExporter.InitTests(StringLoader.GetString(580720235), configuration.BoxTestUserNameExport);
                }, true),
            CreateAction(
                GetLocalizationResource(StringLoader.GetString(580720129)), 
                () =>
                {
                    userExporter.TestUsers(configuration.BoxTestUserNameExport);
                }, GetLocalizationResource(StringLoader.GetString(580719748)), GetLocalizationResource(StringLoader.GetString(580719715)), true),
            CreateAction(
                GetLocalizationResource(StringLoader.GetString(580720620)),
                userExporter.TestFolderFileRead, GetLocalizationResource(StringLoader.GetString(580719748)), GetLocalizationResource(StringLoader.GetString(580719715)), true)
        };

        return actions;
    }
}
