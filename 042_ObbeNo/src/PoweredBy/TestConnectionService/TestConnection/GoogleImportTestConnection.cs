/*
 * Assembles the ordered list of connection-test actions for a Google import. One
 * GoogleUserImporter is built from the configuration after its Google tokens are cleared, and
 * every action's delegate calls into that shared importer, several of them passing the
 * configuration's GMail admin name. Two base checks always lead the list. A block of per-service
 * checks is added only when neither the Vault flag nor the email-send flag is set, and an import
 * test built by TestActionFactory always closes the list.
 */
using mireza.Migration.Core;
using mireza.Migration.Google;
using mireza.Migration.Google.CloudStorage;
using System;
using System.Collections.Generic;
using System.Text;

namespace PoweredBy.TestConnectionService.TestConnection
{
    public class GoogleImportTestConnection : BaseTestConnection
    {
        protected override string Title => GetLocalizationResource("TestConnection_Google_Title");
        /// <summary>
        /// Setting either this flag or the email-send flag to true drops the per-service checks,
        /// leaving only the two base checks and the final import test.
        /// </summary>
        private readonly bool isGoogleVault;
        private readonly bool emailSendTestConnnection;
        public GoogleImportTestConnection(ITestConnectionDependencies dependencies, bool isGoogleVault, bool emailSendTestConnnection = false) : base(dependencies)
        {
            this.isGoogleVault = isGoogleVault;
            this.emailSendTestConnnection = emailSendTestConnnection;
        }

        protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
        {
            GoogleTokenHelper.Clear(configuration);
            // Built once and captured by every delegate below; the actions only wrap calls, so
            // nothing reaches Google until the caller runs them.
            var importer = new GoogleUserImporter(configuration, null);

            var actions = new List<TestAction>
            {
                CreateAction(GetLocalizationResource("TestConnection_Google_CheckGoogleUserCanGAM"), importer.InitTests, GetLocalizationResource(StringLoader.GetString(580719748)), GetLocalizationResource(StringLoader.GetString(580719200)), false, null),
                CreateAction(GetLocalizationResource("TestConnection_Google_CanAccessGoogleGMailApi"), () => importer.TestEmailGMailApi(configuration.GMailAdminName, false), false)
            };

            if (!emailSendTestConnnection && !isGoogleVault)
            {
                actions.AddRange(new List<TestAction>
                {
                    CreateAction(GetLocalizationResource("TestConnection_Google_TestEmailGroups"), () => importer.TestEmailGroups(configuration.GMailAdminName), false),
                    CreateAction(GetLocalizationResource("TestConnection_Google_GetListUsersOrgUnit"), () => importer.TestUserService(), false),
                    CreateAction(GetLocalizationResource("TestConnection_Google_GetListGroups"), () => importer.TestGroupService(), false),
                    CreateAction(GetLocalizationResource("TestConnection_Google_GetListCalendarUser"), () => importer.TestCalendarService(false), false),
                    CreateAction(GetLocalizationResource("TestConnection_Google_TestContactsService"), () => ActionInvoker.InvokeWrapped(importer.TestContactsService), GetLocalizationResource(StringLoader.GetString(580719500)), null, false, null),
                    CreateAction(GetLocalizationResource("TestConnection_Google_GetListDriveUser"), () => importer.TestDriveService(false), false),
                    CreateAction(GetLocalizationResource("TestConnection_Google_TestTasksService"), () => importer.TestTasksService(false), false),
                    CreateAction(GetLocalizationResource("TestConnection_Google_GetListFoldersUser"), () => importer.TestSettingsService(), GetLocalizationResource("TestConnection_Google_IfTestHangsCheckUser"), null, false, null),
                    CreateAction(GetLocalizationResource("TestConnection_Google_TestGroupService"), () => importer.TestResourceCalendarService(configuration.GMailAdminName, false), GetLocalizationResource("TestConnection_Google_IfTestHangsCheckUser"), null, false, null),
                    TestActionFactory.CreateTestAction("TestConnection_Google_GetListDocsUser", () => importer.TestDocsService(false), GetLocalizationResource),
                    TestActionFactory.CreateTestAction("TestConnection_Google_GetListSheetsUser", () => importer.TestSheetsService(false), GetLocalizationResource),
                    TestActionFactory.CreateTestAction("TestConnection_Google_GetListSlidesUser", () => importer.TestSlidesService(false), GetLocalizationResource),
                });
            }

            // Appended after the optional block, so the import test is the last action in both
            // modes.
            actions.Add(TestActionFactory.CreateImportTestAction(importer, configuration.GMailAdminName, GetLocalizationResource, false));

            return actions;
        }
    }
}
