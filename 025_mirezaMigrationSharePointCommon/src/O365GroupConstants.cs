/*
 * Holds compile-time constants shared across the Graph and SharePoint migration code: two embedded
 * images with display sizes, OData annotation keys and type names, sign-in and Graph endpoint
 * templates, OAuth form field names and values, HTTP header names and values, and Teams and group
 * classification strings. Every member is const, so C# copies each value into every assembly that
 * uses it at compile time; changing a value here needs those callers rebuilt as well. Templates
 * with a {0} placeholder are filled with string.Format before use.
 */
namespace mireza.Migration.SharePoint.Common
{
    public static class O365GroupConstants
    {

        /// <summary>
        /// HEIGHT and WIDTH give the display size for IMAGE as text with a px suffix, so they drop
        /// into style or attribute text as-is rather than being used as numbers.
        /// </summary>
        public static class UnableDownloadItemImage
        {
            /// <summary>
            /// Kept as one encoded text literal instead of a resource file, so no file lookup
            /// happens at run time; replace the whole value rather than editing part of it.
            /// </summary>
            public const string IMAGE = "iVBORw0KGgoAAAANSUhEUgAAARAAAAAwCAYAAADZ0SWXAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAciSURBVHhe7ZiBcdw4DEWvhdSQFtJDSkgNaSEdpAN3kApSQRpIA+kgPfj0PPjmF48UV16vL3v33wxnvF8UCAIgJPmvnscQQriQahuN0kMIYUm1jUbpIYSwpNpGo/QQQlhSbaNRegghLKm20Sg9hBCWVNtolB5CCEuqbTRKDyGEJdU2GqWHEMKSahuN0kMIYUm1jUbpIYSwpNpGo/QQQlhSbaNRegghLKm20Sg9hBCWVNtolB5CCEuqbTRKDyGEJdU2GqX/5/j06RObffzw4UMpcx4eHp7mvnv37vHXr1+lhreE2JODL1++lPL2fP78+bkOwpgtPntKvxodQsboEH779u35+s+fP0u9HR8/fnxeb8XXr1+f5/748aPUPxs1yH7QMDmE99YI5T95+7e4tGaoX82jrv9PbHveU/rVrA7hWx/SP6GB6KmK/dfG9zcarH1PxS2/76GBUCOa57n1xnIvD6KzbHvbU/rVpIH8E9m8dQMRvHXwJqjGxbiXQpa/99xAXL+XuJ9l29ue0q/mpQ1Er+IU/vfv359ewfnNIRh9D/NU9dd35vG7/yzyYmC93u7v379r5rHvrKd7GfyNn0f455wP1hasz7pu+/3790+a+zbjqNjZg64RG4cmw7c+a2kOPvRvK7qGP46aU29X/qgB6GnMfPbDmrqX9fp8ofv94lJ/gX37OrI3yldfa+zzKKaOx1fx8Zr04XFSzn0vo9qVrdGZ0Hoz/dZs6+0p/WrYAOYY/SGE2XUlzYPqw5vI7GAyCKLjxTAantiZb/qn2mgcNZFVA6GQlPzR4NqKVbG7fUGh4oP0fnislQ/3RU2B4fFmP70NP2Sj3HK//59GOvsSZ/x130bDDym5G83xccRLGshRzvtYrM7EzM5bfLJu6+wp/WqubSAMgk2gCaaC54XKwWS+H95L7BJw7PZJVNJGNrxIVKjcr0LBvxW6X0UmfD1dw7Y3rFUx+P5G+Bo6PH6P9kkMRjFhz9LwDfrGKLt+IEfxI4fKmfuFPSENH8UZf/GFnBA3+es+eA68trivjz3jiJld1+Wv8H0rFvguX1hf+L51JvBT2kz32N2KbZ09pV+NB6gPHsyue7AcL+AjPGl+6NyuCgqY088f+TZb39fTAZqheV5koAPQNyH81D16cs2YxU30e3LbXqzgDUCH2jXFSc1TQ/tSrLzZe5x8/+6H69J0CM76O6O3waGVpgeD8MZ0xGxvrvO3I9v9IVeePHaz3M5qWjpr3JptnT2lX40CweiDB7Prs2D5fIdi9nt8eDJndkfJH/k2W8PHaJ+O5rlfIJ01erTu6Joz25/wBsihGe3bGV2TpsNHkfNbjUQ+6nB40ztab6RLk82X+Ms9+CA/fVxidxVTMbPhOn870o+GmPlxVr8F2xp7Sr8aAok5Rh88mF2fbd7nCz8Uo+HJnNkdJX/km98/Gy99A5HOGj1ad3TNme1P6FDryTbatzO6pkbBm5JelfnbbfkT3d8Aj9Yb6dK077P++lvJaFxidxVTMbPhOn870mfj7BuIc6nfr8G2xp7Sr8a/j72QBE8xXdd3K8w2T2J63Z+AsjFLptv11z18ky4/fS0l3v19Kbq/L1R99/avnEev7T1HReMxueTVffS5Ap5TNe/+bWSW11leYKRLY19w1t++2QnNu8Sumi7jiNneXFcdCeVcfhwxy+1Z/RZsa+wp/Wo8MRQXSQYOhRdiH8DZ5v1QC/3WqzK2vYA9mW6XwmAuPiqRDDUWX0uJ90ZDoWkuNpgvH47Q/dqzCtt91jd8v5e+AHtGccM37OlwM9CE9s512ee6v61on8A12dFQXnVgNfpm6IfJ8wIjXZrXxxl/FQ/ukTarO7dLTvrYM46Y7W2kj3LuTZrrXHM7o9zCWf0WbGvsKf1V8EM3GkqYM9s8Ae31Psn9GCXBnyo+/Onja6lQYXYvA/sr+kPGAAqWWPTXNNjnCo/baGDfCxW8wEejnw99DHQ4+1x77GF2yGCkS/O4nvF3VXtu1xuLD9/rEUd76/OqdWl8Rzl3O55b56x+C7Y19pT+ahBcDo4Hi8T4U9zRIeOp4CjJ2BF6Usg29xB4BVBPc5BdNJ6aeuroHscLyp/YrMdcLyzun+2lhzneRFRMoL3ILwbrjA7xiFFzYrAG/vk+HBp4nx9+k7cR7N9ti/5A9A8Gfutavyfd5/mS1jfPM/7iq+LJfGwRC93jsHZfE/KZe4842hvXvF681ojZKOceB8BXrjHPOavfgm2dPaWHEMKSahuN0kMIYUm1jUbpIYSwpNpGo/QQQlhSbaNRegghLKm20Sg9hBCWVNtolB5CCEuqbTRKDyGEJdU2GqWHEMKSahuN0kMIYUm1jUbpIYSwpNpGo/QQQlhSbaNRegghLKm20Sg9hBCWVNtolB5CCEuqbTRKDyGEJdU2GqWHEMKSahuN0kMIYcHj499Z1V6EiYJpsgAAAABJRU5ErkJggg==";
            public const string HEIGHT = "48px";
            public const string WIDTH = "272px";
        }

        /// <summary>
        /// Has the same three members as the class above but different sizes (30px by 442px against
        /// 48px by 272px), so callers switch images by class name while member names stay
        /// identical.
        /// </summary>
        public static class UnableDownloadItemImageExceedsLimit
        {
            public const string IMAGE = "iVBORw0KGgoAAAANSUhEUgAAAboAAAAeCAYAAABaDdvJAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAuISURBVHhe7Zy7r0xfG8fH27urREQcCiFRuESEgkQIeiKiIREKicZdFG5xa4Sg03BIVBJCJBREQ0EhCo6IiMrdH/B792ed/R3P7LPWzJ4xM+aM55OsrL3XPOv2rGfd9zlj/suoOI7jOE6f8r/cdxzHcZy+xCc6x3Ecp6/xic5xHMfpa3yicxzHcfoan+gcx3GcvsYnOsdxHKev8YlulLFx48bKmDFjgt+ISZMmBdkrV67kIb0J5aOclNfpLs3Y07/AaOkz8PLly1BWHM/NMprq+qd0dKLbuXNnUKQPYO3j+/fvNX49vn37FvwfP34Ev1dR+VTeXuTLly+VWbNmBXu+ceNGHjr6acaeipw+fbo60BbdmjVrcqnRRbv7jBZxcq1MSCl+/fqVP9U+l6VY107YeK/0m45OdO/evQt+Lw9gjlOG169fV4aGhsLzhw8fgv+v8/Dhw/zJicEgv3///vxtmFYmpG7RCRvvlX7jR5dOR9Bqv19283PmzKkMDAyE53nz5gW/m7BDQp+9esTIP1iy7t69e/kv/y6HDx8Oi/zVq1fnIb1NJ2w8lWa3xwef6JyO0i+7+cmTJ1fevn0bBvG1a9fmod2nlSNGp/twRHnp0qXKxIkTK7t27cpDe5tO2HijNLs1PnR9otOZNTM6Z7Y6v2VmJwzwdVG6aNGimnNtjgMOHjwYwvldcbkP5DfL3bt3a+SsU15AOawcz8RtBOXSZX4sHuUhH9URxzNhtqy881txddPMhwLoVfnglyk/FNtDerDtYXny5ElNnXG8Ey6Iu3fv3vytUpUrcz9h24x0aOsixTJIp/Ugb2TZGRFfOyScbIe8rQ6LdwqUh9/s5X3RBqzTPZXVMY50cPrNlgVHetKVyn3//v3wjs+74gNXBNRB5cOP9Qfq3ah92w3tp/xUHsqrsspO+c3WIdamZftpWbmyfQY5q7eYbovI/k+ePFkZN25ceC5i7YIyqyy2bWQvqkeqD7169arGDnluVMYYyouyQSf6De+tjg8tk820HSPbsvMPo4MTp06dCu/ZSqf6m3WxcMI+f/4c4j9+/HjE73LkJ+rJ4SgHHDhwIPo7bnBwMMjEePHiRbIOYuHChdHfcbas0gnOIv1Z2VjY5cuXq/FjTnWN0ag9rA7u3LkTlZFD55BKC53FsPWPOdpI1CvDjh07cqmRyB5SZUuFq06gMOkTm0zFw6mNUjoG+24dsqSPzlK/w9DQULIM2J/6TSodOWtPZZEtxpygfApT++DzrjwpY6qvSP9l+2lZubJ9hjix34mfQjY6MDAQ3u1YZO2pUd+LhcsuwKYbc+i0HpJTXaEYpjyaKSPO1lNhSjMVJzU+tIO/dnTJljUz+ErWaJWsgnnocHhmRPSU4CuMS02YOnVqJTPmEAcZK6dVL1y/fj34GzZsCHngso4VwpDfs2dPWFmeOHEihGUGXU2P9OHQoUPBj8FKjXJljVbJGjXEw9d5NKuX58+fh2fVhzJQZ6CsqRVks+jCOzPscPFr8ymLbQ/SoF5w9erV4MPmzZuDr3xUZ8nu3r07+F+/fq1kRh2eQXqdP39+HpLGlkG65AhI6BiINkKOdLOBJYQhpw+gUlBPqyflYetv7fHp06f500gePHgQ4pGG9CHbwe6K91TIyh6RB+Qpv3SkvJHF5tEZ4bJdfN7RMZw9ezbIEq4y4NMm2B9lBOwVrL2q33SSmTNnVm2B9mG1r/ZU+K1bt0b0FepAO40dO7Z0P22mP5ftM7J/5EgLOaWXQjZ67Nix4DciZXuESx9qK9lFEVsPbAzQabt2SeTbrn7zJ+NDy2QZdAxWbGRhs2FWL4aBZPFFpryqrF2NsWKyaVuXKTvIZMoP71mjh3RwikMZIDOemrgxl0K/Z0afh9SivDLjyEOGsXVSOZrRSTGM+iqu1REoXPnEKJs3KzTJoX8LOiimkUo3RkrWtg/527qmHHIxbPmtTCpv2o0w7EhITvpE37xnnT7sXEC6sG1m86D9LdQJG80moKqMHPUXxfYQsXjWqaySs/WBVLplUFxcPahzsZy2HEqn2FdE2X5aVq6ZPmPbjnYq2n4RaxOiWduLtYkdN1TmVLq2fqpHjJhMMazZspfpN5CK3yl6+mMULjKFPk1lF7Ru3bqa3ZtFn+9u2rQp+Ddv3qxMmTIlOMVZunRp8Bv9rQyr30aMHz8+f4pj6wDF9z/Ffq48bdq0/KmzFO8cGumgVebOnZs/DVPm02x2AO1A7VRvh7hq1apgI6xyWeFyz6AdxcqVK4NfxLY/aa9YsSLYKCvjImX+lisWz6K2kdyMGTOC302oczbw5W/DrF+/Pn/6TapvlO2nZeWa6TNbt26t7uBoJ8Ye7qFSOyWNU9iE7p6WL18ewoBn7s+axeqm0Wf6Hd0ZNaBMv/kbjLqvLs+fPx98e1yUrTRCmOXnz5/B1xYb2HpzTLRs2bI85DfZiimkZZ2Oh+rRqHMVL4RbuSAuy8ePH/OnziLdijIDcitwwS6KE5g97rOum51c9WYA1SCKvWWr1XA03giO7DQBYcOqQyswGFs9yG3fvj2XGOb9+/f5U/dg0LPHz3DkyJH86Tdl+kbZflpWrlGfYeA+fvx4GGuyHWN1YbNt27Zcovewk3CnFqGjjVH75wUYHI1I57hw4UIe+htNiJyTy9CfPXtW84nravP3LfzNizoaHZOvxeqtvJg0gQ6sLw71VRtoRc85ub42In3yETZ/oXs74qR2rRYmbQ2y586dC3ng+CKqnfD3MMqHQUorNuqsQUx3A0UoT9kVnr7kQv7MmTMhjHyZwGxdbRmQR1+stLuJJirshEEUG+NT6jKTXBHunqHRl5DUFVR36dzaIehLOA16kuOOTGEpG9OXkrLlP4VJGD3RZwYHB0MY/UJf5y1YsCD4tq9QP/RKncr207JyzfQZ4tAmjDUsGpQGk10M2l7jjZxdiPNc/CqxHXA/Tj2ph+5jYcmSJflT70KZZc8dI2uIjsEZM1nYbFJns5LFt0hW57s2fszpHJnz9NjvpG/P2VNyOH5LQRqxODiI3UtYx12OyDpNVEbxrU5ietK9UNEpvnQXo5n2qKd78qIeQncV1qltiijdlL7sXVW9exjipyBvydlyNFN/yUmfqbJwTyEZSOVhyxRzNg3uPIq/Q6N7S36HlL3WszFcPaxc0Sm9mN4Vj7zpJ9hNqu0Vp2w/LStXts+k6mj7byNiOoCUXShP6VBIVmVTuind1Ru/QHLWzoph7Si75Gw+zYwP7aCjOzq+uIKsIYIP2krbMJgwYUKNX0TxWDGxQlR8jop0pAA64tqyZUvwi7CC5ZxdKwhWV1kDVHdowDNhFy9ezENGws6Q47NiPMKAI483b96Eu4ni8SmrWo5DBHoinuR0/HX79u3wbnUS0xNpIS8dqBz79u0L7/WOLxq1hwXdk25mxHnIcDzqyGpc7Q2sfIvtxK4whspAeWlLqwfe7fEbz8UyIKcypLBHn/Y5VX9h9SAZxdEdXRHKwd8JaeWeyoOdBbag+vI7OlPdFA+OHj1as2PWMzvdbDIL70ofn/ds4Kge5cperW5TNqYdlrXtGKl7SIu+xKVOujLQ14/s8tgVYzePHj2qqZ/Kpzhl+2lZubJ9BplYuWz/bUSzthfr4xbFU1qLFy8Oba06y47qjV+gfK2dFcM60W+gmfGhLeQTXt+RKS6sElh1C7s6yYw1D3Wc1tAuKxsI85Dh3blsz65qHcf5e4zaO7p6cK6vM3T7oYT9uGH69On5k+O0hv3AQvdBnz59qn70YHe4juP8PcYw2+XPfQODzuzZs6tftBVhi88f86Y+Z3acMvDvkFIfDHEkw3Hc3/zU23GcYfpyR8cEpjN/e4ass3qf5Jx2cO3atRF3sDzrvtAnOcfpDfpyR+c4juM4oi93dI7jOI4jfKJzHMdx+hqf6BzHcZy+xic6x3Ecp4+pVP4Pq8SUcjtini0AAAAASUVORK5CYII=";
            public const string HEIGHT = "30px";
            public const string WIDTH = "442px";
        }

        /// <summary>
        /// Fixed timestamp literal ending in a lowercase z rather than Z, which matters to any
        /// exact string comparison against it.
        /// </summary>
        public const string DELTA_LAST_MODIFIED_DATE = "2002-01-01T00:00:00.000z";

        /// <summary>
        /// Neither this nor GRAPH_BASE_URL ends in a slash, so callers appending a path must add
        /// the separator themselves.
        /// </summary>
        public const string WINDOWS_LOGIN_COMMON = "https://login.windows.net/common";
        public const string GRAPH_BASE_URL = "https://graph.microsoft.com";
        public const string SITE_URL_KEY = "SiteUrl";
        public const string OWNERS_ODATA_BIND = "owners@odata.bind";
        /// <summary>
        /// Unlike OWNERS_ODATA_BIND, the property in this value is singular "user", so it binds a
        /// single entity.
        /// </summary>
        public const string USERS_ODATA_BIND = "user@odata.bind";
        /// <summary>
        /// OData type names carry a leading #; MICROSOFT_GRAPH_TEAMS_TAB,
        /// MICROSOFT_GRAPH_PLANNER_CHECK_LIST_ITEM and USER_IDENTITY_ODATA_TYPE do not, so the two
        /// forms must not be made to match by hand.
        /// </summary>
        public const string MICROSOFT_TEAMS_CORE_CHANNEL = "#Microsoft.Teams.Core.channel";
        public const string MICROSOFT_GRAPH_AAD_USER_CONVERSATION_MEMBER = "#microsoft.graph.aadUserConversationMember";
        public const string PUBLIC_GROUP = "Public";
        /// <summary>
        /// The channel membership strings are all lowercase, matching the Graph membershipType
        /// values; unknownFutureValue is Graph's sentinel for enum members a client did not ask to
        /// receive.
        /// </summary>
        public const string PRIVATE_CHANNEL = "private";
        public const string SHARED_CHANNEL = "shared";

        public const string UNKNOWN_FUTURE_VALUE_CHANNEL = "unknownFutureValue";
        public const string STANDARD_CHANNEL = "standard";

        /// <summary>
        /// A relative path template; string.Format(OPEN_ID, "mytenant") gives
        /// "/mytenant/.well-known/openid-configuration", ready to append to a sign-in host.
        /// </summary>
        public const string OPEN_ID = "/{0}/.well-known/openid-configuration";
        /// <summary>
        /// The US and COM templates differ only in the host's top-level domain; both take the
        /// tenant in {0}.
        /// </summary>
        public const string OPENID_CONFIGURATION_URL_US = "https://login.microsoftonline.us/{0}/.well-known/openid-configuration";
        public const string OPENID_CONFIGURATION_URL_COM = "https://login.microsoftonline.com/{0}/.well-known/openid-configuration";
        /// <summary>
        /// Holds the same template as CHAT_MEMBER_ID_FORMAT, but the two are separate constants, so
        /// changing one leaves the other as it is.
        /// </summary>
        public const string USERS_V1 = "https://graph.microsoft.com/v1.0/users('{0}')";
        public const string EXCHANGE = "Office 365 Exchange Online";
        /// <summary>
        /// A Graph group property; a group whose resourceProvisioningOptions contains RESOURCE_TEAM
        /// is team-enabled.
        /// </summary>
        public const string RESOURCE_PROVISION_OPTIONS = "resourceProvisioningOptions";
        public const string RESOURCE_TEAM = "Team";
        public const string CONVERSATION_PRIORITY = "normal";
        /// <summary>
        /// Standard email header names used to thread a reply to earlier messages.
        /// </summary>
        public const string IN_REPLY_TO_EMAIL = "In-Reply-To";
        public const string REFERENCES = "References";
        /// <summary>
        /// The Graph groupTypes value that marks a Microsoft 365 group.
        /// </summary>
        public const string UNIFIED_GROUP = "Unified";
        /// <summary>
        /// A page of 50 is the largest Graph accepts when listing channel messages.
        /// </summary>
        public const int CHANNEL_MESSAGE_MAX_PAGE_SIZE = 50;
        public const int MAX_SLEEP_TIME = 180000;
        public const int BATCH_SIZE = 20;
        /// <summary>
        /// Lowercase, which is fine because HTTP authentication scheme names are matched
        /// case-insensitively.
        /// </summary>
        public const string AUTHENTICATION_SCHEME_NAME = "bearer";
        public const string USER_AGENT = "User-Agent";
        /// <summary>
        /// A path with no tenant and no host; callers put it after the sign-in host and tenant
        /// segment.
        /// </summary>
        public const string OAUTH_TOKEN_SEGMENTS_URL = "/oauth2/token";
        public const string APPLICATION_JSON = "application/json";
        /// <summary>
        /// Case and number differ across these role strings: "Member", plural "Owners", capitalised
        /// "Owner", and lowercase "owner" for channel and chat, so ordinal comparisons must use the
        /// matching constant.
        /// </summary>
        public const string OFFICE365_GROUP_MEMBER = "Member";
        public const string OFFICE365_GROUP_OWNERS = "Owners";
        public const string GOOGLE_GROUP_OWNER = "Owner";
        public const string CHANNEL_OWNER = "owner";
        public const string CHAT_OWNER = "owner";
        public const string DEFAULT_CHANNEL_GENERAL = "General";
        public const string SHAREPOINT_SYSTEM_ACCOUNT = "System Account";
        /// <summary>
        /// The value "code" asks the sign-in endpoint for an authorization code, which is later
        /// redeemed with AUTHORISATION_CODE as the grant_type value.
        /// </summary>
        public const string AUTHORISATION_TYPE_PARAMETER = "code";
        public const string CLIENT_ID_PARAMETER = "client_id";
        public const string CLIENT_SECRET_PARAMETER = "client_secret";
        /// <summary>
        /// Same value as CLIENT_SECRET_PARAMETER; both name the same form field.
        /// </summary>
        public const string CLIENT_SECRET = "client_secret";
        public const string GRANT_TYPE_PARAMETER = "grant_type";
        public const string RESOURCE_PARAMETER = "resource";
        /// <summary>
        /// A grant_type value used to trade a refresh token for a new access token.
        /// </summary>
        public const string GRANT_TYPE_REFRESH_TOKEN = "refresh_token";
        /// <summary>
        /// Header carrying an ETag, so an update succeeds only if the resource has not changed
        /// since it was read.
        /// </summary>
        public const string IF_MATCH = "If-Match";
        /// <summary>
        /// Name of the Prefer header; INCLUDE_UNKNOWN_ENUM_MEMBERS and RETURN_REPRESENTATION are
        /// values for it.
        /// </summary>
        public const string PREFER = "Prefer";
        /// <summary>
        /// Asks Graph to return evolvable enum members by name instead of unknownFutureValue.
        /// </summary>
        public const string INCLUDE_UNKNOWN_ENUM_MEMBERS = "include-unknown-enum-members";
        /// <summary>
        /// Asks the server to return the updated resource in the response body.
        /// </summary>
        public const string RETURN_REPRESENTATION = "return=representation";
        /// <summary>
        /// Same host as OPENID_CONFIGURATION_URL_COM, without a tenant or path.
        /// </summary>
        public const string HTTPS_LOGIN_MICROSOFTONLINE_COM = "https://login.microsoftonline.com";
        public const string CLIENT_REDIRECT_URI_PARAMETER = "redirect_uri";
        public const string AUTHORISATION_CODE = "authorization_code";
        public const string CHAT_MEMBER_ID_FORMAT = "https://graph.microsoft.com/v1.0/users('{0}')";
        public const string AUTHORIZATION_HEADER_KEY = "Authorization";
        /// <summary>
        /// Together with MIGRATION_MODE, these annotation keys create a team or channel in Teams
        /// import mode, so historical content can be written before the resource is completed.
        /// </summary>
        public const string MICROSOFT_GRAPH_CHANNEL_CREATION_MODE = "@microsoft.graph.channelCreationMode";
        public const string MICROSOFT_GRAPH_TEAM_CREATION_MODE = "@microsoft.graph.teamCreationMode";
        public const string MIGRATION_MODE = "migration";
        /// <summary>
        /// TEMPLATE_ODATA_BIND binds a new team to the standard template named in the URL below.
        /// </summary>
        public const string TEMPLATE_ODATA_BIND = "template@odata.bind";
        public const string HTTPS_GRAPH_MICROSOFT_COM_V1_TEAMS_TEMPLATES_STANDARD = "https://graph.microsoft.com/v1.0/teamsTemplates('standard')";
        public const string CHANNELS = "channels";
        public const string MICROSOFT_GRAPH_TEAMS_TAB = "microsoft.graph.teamsTab";
        public const string TEAMS_APP_ODATA_BIND = "teamsApp@odata.bind";
        public const string MICROSOFT_GRAPH_PLANNER_CHECK_LIST_ITEM = "microsoft.graph.plannerChecklistItem";
        public const string USER_IDENTITY_ODATA_TYPE = "microsoft.graph.identity";
        /// <summary>
        /// Has the leading #, unlike MICROSOFT_GRAPH_PLANNER_CHECK_LIST_ITEM, so keep each value
        /// exactly as written.
        /// </summary>
        public const string MICROSOFT_GRAPH_PLANNER_ASSIGNMENT = "#microsoft.graph.plannerAssignment";
    }
}
