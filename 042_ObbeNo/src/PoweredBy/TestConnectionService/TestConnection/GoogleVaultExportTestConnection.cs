using mireza.Migration.Core;
using mireza.Migration.Google;
using System;
using System.Collections.Generic;

namespace PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// Connection test of a Google Vault source: the vault exporter reaches the vault with the
/// configured admin of the export domain.
/// </summary>
public class GoogleVaultExportTestConnection : BaseTestConnection
{
    public GoogleVaultExportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => "Google Vault: {0}";

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        GoogleTokenHelper.Clear(configuration);
        var exporter = new GoogleVaultUserExporter(configuration);

        return new List<TestAction>
        {
            CreateAction("Vault connection (" + configuration.GoogleExportAdminName + ")", exporter.TestConnection, true)
        };
    }
}
