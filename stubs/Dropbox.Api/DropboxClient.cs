// Stand-in for the Dropbox.Api library (not served by any registry): the clients, their settings
// and the exceptions that the callers use. A team's members and files are kept on this machine
// under <StandInDataFolder>/Dropbox (LocalDropbox.cs), so no call leaves the machine.
using System;
using System.Threading.Tasks;
using Dropbox.Api.Common;
using Dropbox.Api.Files;
using Dropbox.Api.Team;

namespace Dropbox.Api
{
    /// <summary>Settings shared by the clients; the user agent is kept for the requests' logs.</summary>
    public sealed class DropboxClientConfig
    {
        public DropboxClientConfig() { }

        public DropboxClientConfig(string userAgent) { UserAgent = userAgent; }

        public string UserAgent { get; set; }

        public int MaxRetriesOnError { get; set; } = 4;

        public System.Net.Http.HttpClient HttpClient { get; set; }
    }

    /// <summary>A client acting for the whole team, with a team access token.</summary>
    public sealed class DropboxTeamClient
    {
        internal readonly string AccessToken;
        internal readonly DropboxClientConfig Config;

        public DropboxTeamClient(string oauth2AccessToken, DropboxClientConfig config)
        {
            if (string.IsNullOrEmpty(oauth2AccessToken))
                throw new ArgumentNullException(nameof(oauth2AccessToken));
            AccessToken = oauth2AccessToken;
            Config = config ?? new DropboxClientConfig();
            Team = new TeamTeamRoutes(this);
        }

        public DropboxTeamClient(string oauth2AccessToken) : this(oauth2AccessToken, null) { }

        public TeamTeamRoutes Team { get; }

        /// <summary>A client that acts as the given team member.</summary>
        public DropboxClient AsMember(string memberId)
        {
            return new DropboxClient(this, LocalDropbox.RequireMember(AccessToken, memberId), false, null);
        }

        /// <summary>A client that acts as the given team admin, with admin rights.</summary>
        public DropboxClient AsAdmin(string memberId)
        {
            var member = LocalDropbox.RequireMember(AccessToken, memberId);
            if (!LocalDropbox.IsAdmin(member))
                throw new HttpException(400, "Error in call to API function: member " + memberId + " is not a team admin", null);
            return new DropboxClient(this, member, true, null);
        }
    }

    /// <summary>A client acting as one member, rooted at a namespace (PathRoot).</summary>
    public sealed class DropboxClient
    {
        internal readonly DropboxTeamClient TeamClient;
        internal readonly LocalDropbox.MemberRecord Member;
        internal readonly bool AsAdmin;
        internal readonly PathRoot PathRoot;

        internal DropboxClient(DropboxTeamClient teamClient, LocalDropbox.MemberRecord member, bool asAdmin, PathRoot pathRoot)
        {
            TeamClient = teamClient;
            Member = member;
            AsAdmin = asAdmin;
            PathRoot = pathRoot;
            Files = new FilesUserRoutes(this);
        }

        public FilesUserRoutes Files { get; }

        /// <summary>The same member's client, with paths taken from the given root.</summary>
        public DropboxClient WithPathRoot(PathRoot pathRoot)
        {
            return new DropboxClient(TeamClient, Member, AsAdmin, pathRoot);
        }

        /// <summary>The folder of the namespace that this client's paths start from.</summary>
        internal string NamespaceFolder()
        {
            string namespaceId;
            if (PathRoot is PathRoot.NamespaceId ns)
                namespaceId = ns.Value;
            else if (PathRoot is PathRoot.Root root)
                namespaceId = root.Value;
            else
                namespaceId = Member.MemberFolderId;
            return LocalDropbox.NamespaceFolder(namespaceId);
        }
    }

    /// <summary>Base of the errors that the clients raise.</summary>
    public class DropboxException : Exception
    {
        public DropboxException() { }

        public DropboxException(string message) : base(message) { }

        public DropboxException(string message, Exception inner) : base(message, inner) { }

        public string RequestId { get; protected set; }
    }

    /// <summary>An HTTP error with its status code.</summary>
    public class HttpException : DropboxException
    {
        public HttpException(int statusCode, string message = null, Uri uri = null)
            : base(message ?? ("HTTP status " + statusCode))
        {
            StatusCode = statusCode;
            RequestUri = uri;
        }

        public int StatusCode { get; }

        public Uri RequestUri { get; }
    }

    /// <summary>The token was refused.</summary>
    public class AuthException : HttpException
    {
        public AuthException(Auth.AuthError errorResponse, string message = null, Uri uri = null)
            : base(401, message ?? errorResponse?.ToString(), uri)
        {
            ErrorResponse = errorResponse;
        }

        public Auth.AuthError ErrorResponse { get; }
    }

    /// <summary>Too many requests; ErrorResponse tells how long to wait.</summary>
    public class RateLimitException : HttpException
    {
        public RateLimitException(Auth.RateLimitError errorResponse, string message = null, Uri uri = null)
            : base(429, message, uri)
        {
            ErrorResponse = errorResponse;
        }

        public Auth.RateLimitError ErrorResponse { get; }
    }

    /// <summary>The server asked for the call to be made again.</summary>
    public class RetryException : HttpException
    {
        public RetryException(int statusCode, string message = null, Uri uri = null) : base(statusCode, message, uri) { }
    }

    /// <summary>A route's own error, carried as its error union.</summary>
    public class ApiException<TError> : DropboxException
    {
        public ApiException(TError errorResponse, string message = null)
            : base(message ?? Convert.ToString(errorResponse))
        {
            ErrorResponse = errorResponse;
        }

        public TError ErrorResponse { get; }
    }
}
