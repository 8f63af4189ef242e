namespace PoweredBy.TestConnectionService.TestConnection;

/// <summary>
/// Localization keys of the protocols whose title a connection test shows.
/// </summary>
public static class ProtocolTypes
{
    public const string OracleCommunications = "OracleCommunications";
}

/// <summary>
/// Localization keys of the single steps of a connection test.
/// </summary>
public static class TestMigrationAction
{
    public const string TestAddressBookConnection = "TestAddressBookConnection";

    public const string TestCalendarConnection = "TestCalendarConnection";
}
