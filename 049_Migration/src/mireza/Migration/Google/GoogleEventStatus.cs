/*
 * Holds the lowercase status strings used by Google events: confirmed, tentative and cancelled.
 */
namespace mireza.Migration.Google
{
  public static class GoogleEventStatus
  {
    public const string Confirmed = "confirmed";

    public const string Tentative = "tentative";

    public const string Cancelled = "cancelled";
  }
}
