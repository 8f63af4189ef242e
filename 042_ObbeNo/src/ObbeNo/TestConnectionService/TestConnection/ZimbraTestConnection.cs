/*
 * Tests a Zimbra source with three checks built from the same configuration: admin access,
 * delegated SOAP mailbox access and delegated REST mailbox access.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Zimbra;
using MelveVia.Grpc.Common.Models.Localization;

namespace PoweredBy.TestConnectionService.TestConnection;

public class ZimbraTestConnection : BaseTestConnection
{
    public ZimbraTestConnection(ITestConnectionDependencies dependencies)
        : base(dependencies)
    {
    }

    protected override string Title => "ZIMBRADETAILS_LB";

    protected override IList<TestAction> GetActions(mireza.Migration.Core.Configuration configuration, Guid configurationId)
    {
        // The admin and SOAP checks are critical and the REST check is not; each lambda defers the
        // exporter call until the action runs, so building this list contacts nothing.
        return new List<TestAction>
        {
            CreateAction(GetLocalizationResource("EWSTESTCONN_ADMIN_TITLE"), () => ZimbraUserExporter.TestAdminConnection(configuration), isCritical: true),
            CreateAction(GetLocalizationResource("EWSTESTCONN_MBX_SOAP_TITLE"), () => ZimbraUserExporter.TestDelegatedSOAPConnection(configuration), isCritical: true),
            CreateAction(GetLocalizationResource("EWSTESTCONN_MBX_REST_TITLE"), () => ZimbraUserExporter.TestDelegatedRESTConnection(configuration), isCritical: false),
        };
    }
}
