/*
 * Lowercase event status strings as compile-time constants, so they are inlined wherever
 * referenced.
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
