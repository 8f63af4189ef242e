namespace mireza.Migration.Google
{
    /// <summary>
    /// An attendee's answer to an invitation; its number follows the address ("address:n") where
    /// attendees are carried as text.
    /// </summary>
    public enum AttendeeResponseStatus
    {
        None,
        Accepted,
        Declined,
        Tentative
    }
}
