/*
 * Runs the Google export connection checks. It clears the configuration's Google token state and
 * builds one user exporter. Actions for Gmail, groups, calendar, contacts, Drive, tasks, settings
 * and resource calendars all share that exporter, and a factory-made export action is appended at
 * the end.
 */
using mireza.Migration.Google;
using mireza.Migration.Core;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;

public class GoogleExportTestConnection : BaseTestConnection
{
    public GoogleExportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => GetLocalizationResource(StringLoader.GetString(580719299));

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {

        // Clearing happens before the exporter is constructed, so the exporter is created from the
        // configuration after the clear.
        GoogleTokenHelper.Clear(configuration);
        GoogleUserExporter googleExporter = new(configuration);

        // No action in this list is critical, because isCritical is omitted or false, so every
        // check runs even after an earlier one fails. Null messages fall back to the default
        // texts.
        List<TestAction> actions = new()
        {
            CreateAction(GetLocalizationResource(StringLoader.GetString(580719274)), googleExporter.InitTests, GetLocalizationResource(StringLoader.GetString(580719748)), GetLocalizationResource(StringLoader.GetString(580719200))),
            CreateAction(GetLocalizationResource(StringLoader.GetString(580719174)), () => { googleExporter.TestEmailGMailApi(configuration.GoogleExportAdminName, true); }, null, null),
            CreateAction(GetLocalizationResource(StringLoader.GetString(580719152)), googleExporter.TestGroupService, null, null, false),
            CreateAction(GetLocalizationResource(StringLoader.GetString(580719584)), () => { googleExporter.TestCalendarService(true); }, null, null, false),
            CreateAction(GetLocalizationResource(StringLoader.GetString(580719570)), () => { googleExporter.TestContactsService(); }, GetLocalizationResource(StringLoader.GetString(580719500)), null, false),
            CreateAction(GetLocalizationResource(StringLoader.GetString(580719484)), () => { googleExporter.TestDriveService(true); }, null, null, false),
            CreateAction(GetLocalizationResource(StringLoader.GetString(580719405)), () => { googleExporter.TestTasksService(true); }, null, null, false),
            CreateAction(GetLocalizationResource(StringLoader.GetString(580719378)), googleExporter.TestSettingsService, GetLocalizationResource(StringLoader.GetString(580721866)), null, false),
            CreateAction(GetLocalizationResource(StringLoader.GetString(580721806)), () => { googleExporter.TestResourceCalendarService(configuration.GoogleExportAdminName, true); }, GetLocalizationResource(StringLoader.GetString(580721866)), null, false)
        };

        // Added after the listed checks, so it runs last. GetLocalizationResource is passed as a
        // method group, which lets the factory resolve its own texts through this test's
        // localization.
        actions.Add(TestActionFactory.CreateExportTestAction(googleExporter, configuration.GoogleExportAdminName, GetLocalizationResource, true));

        return actions;
    }
}
