/*
 * Runs a single, non-critical IMAP connection test that uses the default failed and success
 * messages.
 */
using mireza.Migration.Core;
using mireza.Migration.Imap;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;

public class GenericImapTestConnection : BaseTestConnection
{
    public GenericImapTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580720393));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        List<TestAction> actions = new()
        {
            CreateAction(
                StringLoader.GetString(580718833),
                () =>
                {
                    // The exporter is created inside the action, so a constructor exception is
                    // caught by ExecuteAction and reported as this action's failure.
                    new ImapUserExporter(configuration).TestConnection();
                }),
        };

        return actions;
    }
}
