namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Text that the Exchange import adds to migrated items.
    /// </summary>
    internal static class MigrationUtil
    {
        /// <summary>
        /// The suffix that marks a migrated item's subject with the configured tag: " - " and the tag
        /// (as 006's AppointmentConverter wrote it).
        /// </summary>
        internal static string BuildTaggedMessageString(string tag)
        {
            return " - " + tag;
        }
    }

    /// <summary>
    /// Parts of the organizer's address-book entry that ExchangeAppointment writes.
    /// </summary>
    internal static class InternalMessage
    {
        /// <summary>The address-book entry prefix of the sender blob (hidden string, as 006 reads it).</summary>
        internal static string BlobHeader => StringDecoder.GetString(1968672685);
    }

    /// <summary>
    /// HTML that the Exchange import embeds in item bodies.
    /// </summary>
    internal static class EmbedHTMLHelper
    {
        /// <summary>
        /// The Google Meet (Hangout) entry of a migrated Google appointment: {par_hangout} is the
        /// meeting address and {par_pin} the conference notes.
        /// </summary>
        internal const string ExchangeImportGoogleLocationHost =
            "<div><p>Join the meeting: <a href=\"{par_hangout}\" target=\"_blank\">{par_hangout}</a></p><p>{par_pin}</p></div>";
    }
}
