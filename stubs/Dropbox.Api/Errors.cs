// Stand-in for the Dropbox.Api library: the error unions of the auth, async and common routes.
using Dropbox.Api.Stone;

namespace Dropbox.Api.Auth
{
    /// <summary>Why a token was refused.</summary>
    public sealed class AuthError : Union
    {
        public AuthError(string tag) : base(tag) { }

        public bool IsInvalidAccessToken => Is("invalid_access_token");
        public bool IsExpiredAccessToken => Is("expired_access_token");
        public bool IsInvalidSelectUser => Is("invalid_select_user");
        public bool IsInvalidSelectAdmin => Is("invalid_select_admin");
        public bool IsUserSuspended => Is("user_suspended");
        public bool IsOther => Is("other");
    }

    /// <summary>Rate limit details: RetryAfter is the wait in seconds.</summary>
    public sealed class RateLimitError
    {
        public RateLimitError(ulong retryAfter = 1) { RetryAfter = retryAfter; }

        public ulong RetryAfter { get; }
    }
}

namespace Dropbox.Api.Async
{
    /// <summary>Error of polling an asynchronous job.</summary>
    public sealed class PollError : Union
    {
        public PollError(string tag) : base(tag) { }

        public bool IsInvalidAsyncJobId => Is("invalid_async_job_id");
        public bool IsInternalError => Is("internal_error");
        public bool IsOther => Is("other");
    }
}

namespace Dropbox.Api.Common
{
    /// <summary>Which namespace the paths of a call start from.</summary>
    public abstract class PathRoot
    {
        public bool IsHome => this is Home;
        public bool IsRoot => this is Root;
        public bool IsNamespaceId => this is NamespaceId;

        /// <summary>The member's own folder.</summary>
        public sealed class Home : PathRoot
        {
            public static readonly Home Instance = new Home();

            public override string ToString() => "{\".tag\": \"home\"}";
        }

        /// <summary>The team's root namespace, checked to be the given one.</summary>
        public sealed class Root : PathRoot
        {
            public Root(string value) { Value = value; }

            public string Value { get; }

            public override string ToString() => "{\".tag\": \"root\", \"root\": \"" + Value + "\"}";
        }

        /// <summary>The given namespace (a member folder, a shared or a team folder).</summary>
        public sealed class NamespaceId : PathRoot
        {
            public NamespaceId(string value) { Value = value; }

            public string Value { get; }

            public override string ToString() => "{\".tag\": \"namespace_id\", \"namespace_id\": \"" + Value + "\"}";
        }
    }
}
