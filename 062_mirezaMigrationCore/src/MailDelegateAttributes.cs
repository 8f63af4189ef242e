namespace mireza.Migration.Core
{
    /// <summary>
    /// Property names in the output of the mail delegate script, one "Name : value" line each.
    /// </summary>
    public static class MailDelegateAttributes
    {
        /// <summary>The line that gives a delegate's access type; the next line holds its address.</summary>
        public const string UserWithDelegateAccess = "UserWithDelegateAccess";
    }
}
