/*
 * Overrides the base connection test with a localized Dropbox title and two test actions that
 * share one exporter built from the supplied configuration.
 */
namespace PoweredBy.TestConnectionService.TestConnection {
  using System;
  using System.Collections.Generic;
  using mireza.Migration.Core;
  using PoweredBy.Localization.Resources;

  public class DropboxTestConnection : BaseTestConnection {
    public DropboxTestConnection(ITestConnectionDependencies dependencies) : base(dependencies) {
    }

    protected override string Title {
      // The title is looked up through localization on every read rather than stored.
      get { return this.GetLocalizationResource(Strings.MigrationsServices_Dropbox_DisplayName); }
    }

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId) {
      // A single exporter backs both actions, so both checks use the same configuration.
      var exporter = new mireza.Migration.Dropbox.DropboxUserExporter(configuration);
      // List order places the plain service check before the check that runs as a user, and both
      // share the preferences label.
      var actions = new List<TestAction> {
        CreateAction(this.GetLocalizationResource(Strings.MigrationsServices_DropboxNoServiceSetting_DisplayName),
                     exporter.TestConnection, 
                     this.GetLocalizationResource(Strings.TestConnection_TestDropboxService_Description),
                     this.GetLocalizationResource(Strings.TestConnection_Preferences_DisplayName)), 
        CreateAction(this.GetLocalizationResource(Strings.MigrationsServices_DropboxNoServiceTest_DisplayName),
                     exporter.TestAsUser,
                     this.GetLocalizationResource(Strings.TestConnection_TestDropboxServiceUser_Description),
                     this.GetLocalizationResource(Strings.TestConnection_Preferences_DisplayName))
      };
      return actions;
    }
  }
}
