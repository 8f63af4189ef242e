/*
 * Holds constants for Office 365 group work: Graph and sign-in endpoints, OAuth 2.0 parameter
 * names and grant types, mail threading headers, and group, team and SharePoint labels; the client
 * builder uses BASE_GRAPH_URL, AUTHENTICATION_SCHEMA_NAME and USER_AGENT for every Graph request.
 */
using System;

namespace mireza.Migration.ExchangeWS.O365Group
{
    /// <summary>
    ///     Exposes constant for Office 365 Group
    /// </summary>
    public class O365GroupConstants
    {
        /// <summary>
        /// Authenticate mutex Name
        /// </summary>
        public const string O365_GROUP_CACHE_MUTEX = "Global\\WELVANIX-O365GroupCacheMutex";

        public const string MS_TEAMS_POWERSHELL_COMMANDLETS = "YOUR_TEAMS_POWERSHELL_CLIENT_ID";

        public const string PUBLIC_GROUP = "Public";

        /// <summary>
        /// The {0} slot is filled through string formatting with a tenant, giving that tenant's
        /// OpenID Connect discovery document.
        /// </summary>
        public const string OPENID_CONFIGURATION_URL = "https://login.microsoftonline.com/{0}/.well-known/openid-configuration";

        public const string BASE_GRAPH_URL = "https://graph.microsoft.com/v1.0";

        public const string BASE_GET_TOKEN_URL = "https://login.microsoftonline.com";

        public const string ONENOTE_BASE_URL = "https://www.onenote.com";

        /// <summary>
        ///     Microsoft Graph default scope
        /// </summary>
        public const string MICROSOFT_GRAPH_SCOPE = "https://graph.microsoft.com";

        public const string SHAREPOINT_ONLINE = "Office 365 SharePoint Online";

        public const string EXCHANGE = "Office 365 Exchange Online";

        public const string RESOURCE_PROVISION_OPTIONS = "resourceProvisioningOptions";

        public const string RESOURCE_TEAM = "Team";

        public const string CONVERSATION_PRIORITY = "normal";

        /// <summary>
        /// Mail header names that tie a reply to the message it answers and to earlier messages in
        /// the thread.
        /// </summary>
        public const string IN_REPLY_TO_EMAIL = "In-Reply-To";

        public const string REFERENCES = "References";

        /// <summary>
        /// Value in a group's groupTypes that marks a unified (Microsoft 365) group rather than a
        /// security or distribution group.
        /// </summary>
        public const string UNIFIED_GROUP = "Unified";

        public const int CHANNEL_MESSAGE_MAX_PAGE_SIZE = 100;

        public const int MAX_SLEEP_TIME = 180000;

        /// <summary>
        /// Authorization scheme placed before the access token; scheme names are case-insensitive
        /// in HTTP, so this lower-case form matches Bearer.
        /// </summary>
        public const string AUTHENTICATION_SCHEMA_NAME = "bearer";

        /// <summary>
        /// Header the client builder fills with the product name and version on each Graph request.
        /// </summary>
        public const string USER_AGENT = "User-Agent";

        /// <summary>
        ///     application/json content type
        /// </summary>
        public const string APPLICATION_JSON = "application/json";

        public const string OFFICE365_GROUP_MEMBER = "Member";

        public const string OFFICE365_GROUP_OWNERS = "Owners";

        public const string GOOGLE_GROUP_OWNER = "Owner";

        public const string DEFAULT_CHANNEL_GENERAL = "General";

        public const string SHAREPOINT_SITE_ASSETS = "Site Assets";

        public const string SHAREPOINT_SYSTEM_ACCOUNT = "System Account";

        public const string OAUTH_TOKEN_SEGMENTS_URL = "/oauth2/token";

        public const string CLIENT_ID_PARAMETER = "client_id";

        public const string CLIENT_SECRET_PARAMETER = "client_secret";

        public const string RESPONSE_TYPE_CODE_PARAMETER = "code";

        public const string SCOPE_PARAMETER = "scope";

        public const string USERNAME_PARAMETER = "username";

        public const string PASSWORD_PARAMETER = "password";

        public const string GRANT_TYPE_PARAMETER = "grant_type";

        public const string RESOURCE_PARAMETER = "resource";

        /// <summary>
        /// Requesting this scope makes the sign-in follow OpenID Connect and return an ID token.
        /// </summary>
        public const string OPEN_ID_SCOPE = "openid";

        /// <summary>
        ///     Microsoft Graph default Redirect Uri
        /// </summary>
        public const string MICROSOFT_GRAPH_REDIRECT_URI_PARAMETER = "redirect_uri";

        /// <summary>
        /// These grant_type values choose the OAuth 2.0 flow: client credentials, refresh token,
        /// password or authorization code.
        /// </summary>
        public const string GRANT_TYPE_CLIENT_CREDENTIALS = "client_credentials";

        public const string GRANT_TYPE_REFRESH_TOKEN = "refresh_token";

        public const string GRANT_TYPE_PASSWORD = "password";

        public const string GRANT_TYPE_AUTHORIZATION = "authorization_code";
    }
}
