/*
 * Builds the Dropbox import connection test as four ordered steps: create a monitor from the
 * configuration, initialise it for a test folder user, create a new monitor, then initialise that
 * one for a test team folder. All four steps share one monitor variable captured by their lambdas.
 * Each connection step uses the monitor assigned by the step before it, so the list order must be
 * kept.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.Core;
using mireza.Migration.Dropbox;
using PoweredBy.Localization;

namespace PoweredBy.TestConnectionService.TestConnection
{
    public class DropboxImportTestConnection : BaseTestConnection
    {
        public DropboxImportTestConnection(ITestConnectionDependencies dependencies) : base(dependencies)
        {
        }

        protected override string Title
        {
            get
            {
                return GetLocalizationResource(ResourceKeys.DROPBOX_IMPORT);
            }
        }

        protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
        {
            // This local is shared by all four lambdas and stays null until a configuration step
            // runs.
            DropboxImportMonitor dropboxImportMonitor = null;

            return new List<TestAction>
            {
                CreateAction(GetLocalizationResource(ResourceKeys.CHECK_4_CONFIGURATION), () =>
                {
                    // The connection step below calls Init on this instance.
                    dropboxImportMonitor = new DropboxImportMonitor(configuration);
                }, GetLocalizationResource(ResourceKeys.BOLD_INFORMATION_COLOR), GetLocalizationResource(ResourceKeys.DEFAULT_INFORMATION_COLOR), true),
                
                CreateAction(GetLocalizationResource(ResourceKeys.CHECK_4_CONNECTION), () =>
                {
                    // Initialises the monitor for the folder user named in the configuration, with
                    // an empty statistics object.
                    dropboxImportMonitor.Init(new UserConfiguration
                    {
                        ObjectType = UserType.Folder,
                        ImportName = configuration.DropboxTestUserName
                    }, new UserStatistics(), true);
                }, GetLocalizationResource(ResourceKeys.BOLD_INFORMATION_COLOR), GetLocalizationResource(ResourceKeys.DEFAULT_INFORMATION_COLOR)),
                
                CreateAction(GetLocalizationResource(ResourceKeys.CHECK_4_TEAM_CONFIGURATION), () =>
                {
                    // Replaces the monitor from the folder steps, so the team Init below runs on a
                    // new instance instead of the one already initialised for the folder user.
                    dropboxImportMonitor = new DropboxImportMonitor(configuration);
                }, GetLocalizationResource(ResourceKeys.BOLD_INFORMATION_COLOR), GetLocalizationResource(ResourceKeys.DEFAULT_INFORMATION_COLOR), true),
                
                CreateAction(GetLocalizationResource(ResourceKeys.CHECK_4_TEAM_CONNECTION), () =>
                {
                    // Same call as the folder check, but with the team object type and the
                    // configured test team folder.
                    dropboxImportMonitor.Init(new UserConfiguration
                    {
                        ObjectType = UserType.MicrosoftTeam,
                        ImportName = configuration.DropboxTestTeamFolder
                    }, new UserStatistics(), true);
                }, GetLocalizationResource(ResourceKeys.BOLD_INFORMATION_COLOR), GetLocalizationResource(ResourceKeys.DEFAULT_INFORMATION_COLOR))
            };
        }
    }
}
