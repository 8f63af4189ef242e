/*
 * Builds the Oracle Communications connection test as three actions (email, address book and
 * calendar), each creating its own exporter from the shared configuration and calling its test
 * method. The address book and calendar actions first check their REST settings, so an empty value
 * stops that action before any exporter is built.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Oracle.Communications;

namespace PoweredBy.TestConnectionService.TestConnection;

public class OracleCommunicationsTestConnection(ITestConnectionDependencies dependencies) : BaseTestConnection(dependencies)
{
    protected override string Title => GetLocalizationResource(ProtocolTypes.OracleCommunications);
    protected override IList<TestAction> GetActions(Configuration configuration, Guid configurationId)
    {
        // The email action uses a fixed label, while the other two take localized labels.
        return
        [
            CreateAction("Email", () => new OracleCommunicationsUserExporter(configuration).TestMailConnection()),
            CreateAction(GetLocalizationResource(TestMigrationAction.TestAddressBookConnection), () =>
            {
                // This check comes first so that a blank contacts setting gives a clear message
                // instead of an exporter failure.
                TestRestHttpCredentials("Address Book", configuration.OracleCommunicationsContactsRestEndpoint, configuration.OracleCommunicationsContactsUsername, configuration.OracleCommunicationsContactsPassword);
                new OracleCommunicationsUserExporter(configuration).TestAddressBookConnection();
            }),
            CreateAction(GetLocalizationResource(TestMigrationAction.TestCalendarConnection), () =>
            {
                TestRestHttpCredentials("Calendar", configuration.OracleCommunicationsCalendarEndpoint, configuration.OracleCommunicationsCalendarUsername, configuration.OracleCommunicationsCalendarPassword);
                new OracleCommunicationsUserExporter(configuration).TestCalendarConnection();
            })
        ];
    }

    /// <summary>
    /// Validates that the endpoint, username, and password are non-empty.
    /// Throws TestConnectionException if any parameter is invalid.
    /// </summary>
    private void TestRestHttpCredentials(string service, string? endpoint, string? username, string? password)
    {
        // Only null or empty values fail here; a value of spaces passes to the exporter.
        if (string.IsNullOrEmpty(endpoint)
            || string.IsNullOrEmpty(username)
            || string.IsNullOrEmpty(password))
        {
            // With service "Calendar" the message begins "The calendar REST URL" and later names
            // "the Calendar".
            throw new TestConnectionException($"The {service.ToLower()} REST URL, username, or password for the {service} is empty. Please input the REST URL, username, and password.", TestConnectionStatus.Failed);
        }
    }
}
