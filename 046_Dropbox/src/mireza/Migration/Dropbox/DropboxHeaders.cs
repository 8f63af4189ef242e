namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Names (and the bearer scheme) of the HTTP headers that the Dropbox API reads.
    /// </summary>
    public static class WebRequestHeaders
    {
        public const string Authorization = "Authorization";

        /// <summary>Prefix of the Authorization value; the token follows it.</summary>
        public const string AuthorizationHeaderBearer = "Bearer ";

        /// <summary>The scheme alone, for AuthenticationHeaderValue.</summary>
        public const string AccessTokenHeaderBearer = "Bearer";

        /// <summary>The access token travels in the Authorization header.</summary>
        public const string AccessToken = Authorization;

        /// <summary>Acts as this team member.</summary>
        public const string DropboxMemberId = "Dropbox-API-Select-User";

        /// <summary>Acts as this team admin.</summary>
        public const string DropboxAdminMemberId = "Dropbox-API-Select-Admin";

        /// <summary>The call's JSON arguments, for content (download/upload) routes.</summary>
        public const string DropboxApiArg = "Dropbox-API-Arg";

        /// <summary>The namespace that paths start from (JSON).</summary>
        public const string DropboxApiPathRoot = "Dropbox-API-Path-Root";
    }

    /// <summary>
    /// The headers of a chunked download, as named in the request's header collection.
    /// </summary>
    public static class DropboxHeader
    {
        public const string SelectUser = WebRequestHeaders.DropboxMemberId;

        public const string SelectAdmin = WebRequestHeaders.DropboxAdminMemberId;

        public const string UserAgent = "User-Agent";

        public const string ApiArg = WebRequestHeaders.DropboxApiArg;
    }
}
