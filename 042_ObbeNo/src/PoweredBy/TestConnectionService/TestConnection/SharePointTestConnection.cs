using mireza.Migration.Core;
using mireza.Migration.SharePoint;
using System;
using System.Collections.Generic;

namespace PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// Connection test of a SharePoint source: the on-premises exporter opens the document library of
/// the configured test user (or the admin) and reads the site users.
/// </summary>
public class SharePointTestConnection : BaseTestConnection
{
    public SharePointTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => "SharePoint: {0}";

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        var exporter = new SharePointOnPremiseUserExporter(configuration);
        var user = string.IsNullOrEmpty(configuration.SharePointOnPremiseTestUserNameExport)
            ? configuration.SharePointOnPremiseAdminNameExport
            : configuration.SharePointOnPremiseTestUserNameExport;

        return new List<TestAction>
        {
            CreateAction("SharePoint site (" + user + ")", () => exporter.InitDocumentExporter(user, user, true), true),
            CreateAction("SharePoint site users", exporter.TestUsers)
        };
    }
}
