namespace PoweredBy.Web
{
    /// <summary>
    /// Names and values the portal's filters and controllers share: the request headers that carry
    /// the selected project and configuration, the placeholder shown instead of a stored password,
    /// the error view, and the title key of a source platform change error.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>Header with the id of the project the browser page works on.</summary>
        public const string ProjectHeaderName = "ProjectId";

        /// <summary>Header with the id of the configuration the browser page works on.</summary>
        public const string ConfigurationHeaderName = "ConfigurationId";

        /// <summary>Sent to the browser instead of a stored password; a value equal to it means "unchanged".</summary>
        public const string MaskedPassword = "********";

        /// <summary>The view that shows an error message.</summary>
        public const string ErrorMessage = "Error";

        /// <summary>Title key of the error shown when the migration source could not be changed.</summary>
        public const string SourcePlatformChangedGroup = "STR_SourcePlatformChanged";
    }
}
