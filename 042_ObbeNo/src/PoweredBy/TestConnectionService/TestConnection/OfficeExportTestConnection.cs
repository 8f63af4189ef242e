using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using mireza.Migration.ExchangeWS;
using mireza.Migration.ExchangeWS.ServiceResolver;
using System;
using System.Collections.Generic;

namespace PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// Connection test of an Exchange / Office 365 source: the Exchange Web Services exporter resolves
/// the service for the test user, then opens that user's inbox.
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

        // As the console's export test: the test user's mailbox, signed in as the administrator.
        var resolverArgs = new ExchangeServiceResolverArgs
        {
            UserId = "testUser1",
            AdminEmail = configuration.ExchangeWsAdminNameExport,
            AdminPassword = configuration.ExchangeWsAdminPasswordExport,
            UserEmail = AsUserEmailHelper.ImportExportAsEmailAddress(configuration.ExchangeWsTestUserNameExport, configuration.ExchangeWsDomainNameExport, false),
            UserPassword = configuration.ExchangeWsAdminPasswordExport,
            AuthenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, true)
        };

        // The exporter has no service until Init resolves one, so Init is the first, critical step.
        return new List<TestAction>
        {
            CreateAction("Initialize connection to Exchange Web Services (EWS)", () => exporter.Init(resolverArgs), true),
            CreateAction("Test Binding to Exchange Web Services (EWS)", exporter.TestConnection, true)
        };
    }
}
