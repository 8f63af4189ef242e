using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using System;
using System.Collections.Generic;

namespace PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// Connection test of an Exchange / Office 365 source: the Exchange Web Services exporter opens
/// the inbox of the configured account.
/// </summary>
public class OfficeExportTestConnection : BaseTestConnection
{
    public OfficeExportTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => "Exchange: {0}";

    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        var exporter = new ExchangeWsUserExporter(configuration);

        return new List<TestAction>
        {
            CreateAction("Exchange Web Services connection", exporter.TestConnection, true)
        };
    }
}
