namespace PoweredBy.Web.Common
{
    /// <summary>
    /// Endpoints of the external login providers (OAuth 2.0 code exchange and the user profile).
    /// </summary>
    public static class Constants
    {
        public static class Google
        {
            /// <summary>Google's OAuth 2.0 token endpoint (authorization code -> tokens).</summary>
            public const string GooglePostTokenUrl = "https://oauth2.googleapis.com/token";
        }

        public static class Microsoft
        {
            /// <summary>Microsoft identity platform v2.0 token endpoint (authorization code -> tokens).</summary>
            public const string MicrosoftPostTokenUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/token";

            /// <summary>Microsoft Graph profile of the signed-in user (mail, userPrincipalName).</summary>
            public const string MicrosoftUrl = "https://graph.microsoft.com/v1.0/me";
        }

        /// <summary>Log text of the batch pages when the tools service (import of migration items) cannot be reached.</summary>
        public const string NotificationImportServiceCommunicationError = "Communication with the import service failed";

        /// <summary>Cache key of a batch's user list on the batch pages; {0} is the configuration id.</summary>
        public const string SelectedUserItemsCacheKeyId = "SelectedUserItems_{0}";
    }
}
