namespace mireza.Migration.Notes;

/// <summary>
/// Separators of the Notes exporters: SEPERATOR joins an attendee address and its reply status
/// code, IDSEPERATOR joins the parts of a composite item id (user and import domain of the
/// default calendar).
/// </summary>
internal static class Definitions
{
    internal const string SEPERATOR = "|";

    internal const string IDSEPERATOR = "|";
}
