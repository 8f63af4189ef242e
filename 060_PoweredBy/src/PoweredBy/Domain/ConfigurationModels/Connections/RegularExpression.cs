namespace PoweredBy.Domain.ConfigurationModels.Connections
{
    /// <summary>
    /// Patterns the connection settings are checked against; the same patterns as the GroupWise
    /// and Lotus Notes platform settings models use.
    /// </summary>
    public static class RegularExpression
    {
        /// <summary>
        /// A host name with an optional http(s):// scheme, or an IPv4 address.
        /// </summary>
        public const string GroupWiseServerConnection = @"^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?((([a-zA-Z0-9]([a-zA-Z0-9-]*[a-zA-Z0-9])?)\.)+)[a-zA-Z]{2,}$|^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$";

        public const string Base64Encoded = @"^[a-zA-Z0-9=]*$";

        public const string Domain = @"^([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?\.)+([a-zA-Z0-9]([-a-zA-Z0-9]*[a-zA-Z0-9])?)$";

        public const string LotusNotesServerConnection = @"^([a-zA-Z0-9& .\-:\/_]*)$";
    }
}
