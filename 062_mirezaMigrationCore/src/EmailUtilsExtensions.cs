namespace mireza.Migration.Core
{
    /// <summary>
    /// EmailUtils' helpers in extension form (EmailUtils itself is not a static class).
    /// </summary>
    public static class EmailUtilsExtensions
    {
        public static DateTime GetEmailDateTimeFromChilkat(this Chilkat.Email email, bool local)
        {
            return EmailUtils.GetEmailDateTimeFromChilkat(email, local);
        }
    }
}
