namespace mireza.Migration.Core
{
    /// <summary>
    /// Placeholders that a configured message label may contain; MessageLabelHelper replaces each
    /// with the user's value (names, addresses, domains).
    /// </summary>
    public static class MessageLabelDefinitions
    {
        public const string EXPORTNAMEWITHDOMAIN = "%exportnamewithdomain%";
        public const string IMPORTNAMEWITHDOMAIN = "%importnamewithdomain%";
        public const string EXPORTADDRESS = "%exportaddress%";
        public const string IMPORTADDRESS = "%importaddress%";
        public const string GIVENNAME = "%givenname%";
        public const string SURNAME = "%surname%";
        public const string EXPORTDOMAIN = "%exportdomain%";
        public const string IMPORTDOMAIN = "%importdomain%";
    }
}
