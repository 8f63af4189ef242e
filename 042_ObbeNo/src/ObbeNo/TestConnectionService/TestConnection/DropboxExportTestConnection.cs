/*
 * Runs the Dropbox export connection checks: a basic connection test, then a test acting as a
 * user. Both are critical, so a failed connection test skips the user test. When a platform
 * connection id is given, the configuration is first switched to multi-server mode with database
 * details.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Dropbox;

namespace PoweredBy.TestConnectionService.TestConnection;

public class DropboxExportTestConnection : BaseTestConnection
{
    private readonly int _platformConnectionId;

    public DropboxExportTestConnection(ITestConnectionDependencies dependencies, int platformConnectionId)
        : base(dependencies)
    {
        _platformConnectionId = platformConnectionId;
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580720606));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // The configuration object is changed in place. It gets the instance id, the connection
        // factory's SQL connection string and provider, and the platform connection id as the
        // source connection. A zero or negative id leaves it untouched.
        if (_platformConnectionId > 0)
        {
            configuration.MultiServerMigration = true;
            configuration.Key = InstanceHelper.GetInstanceId();
            configuration.SqlConnectionString = _dependencies.ConnectionFactory.ConnectionString;
            configuration.DatabaseProvider = _dependencies.ConnectionFactory.DatabaseProvider;
            configuration.SourceConnectionId = _platformConnectionId;
        }

        // Created after the configuration changes above, so the exporter receives the updated
        // configuration.
        var userExporter = new DropboxUserExporter(configuration);
        List<TestAction> actions = new()
        {
            CreateAction(
                GetLocalizationResource(StringLoader.GetString(580720570)),
                () =>
                {
                    userExporter.TestConnection();
                },
                GetLocalizationResource(StringLoader.GetString(580719748)),
                GetLocalizationResource(StringLoader.GetString(580720493)),
                true),
            CreateAction(
                GetLocalizationResource(StringLoader.GetString(580720467)),
                userExporter.TestAsUser,
                GetLocalizationResource(StringLoader.GetString(580719748)),
                GetLocalizationResource(StringLoader.GetString(580720493)),
                true)
        };

        return actions;
    }
}
