// Stand-in for the Dropbox.Api library: the team routes that the callers use (members list),
// answered from the members kept under <StandInDataFolder>/Dropbox/members.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Dropbox.Api.Stone;

namespace Dropbox.Api.Team
{
    /// <summary>Arguments of members/list: page size and whether removed members are listed.</summary>
    public sealed class MembersListArg
    {
        public MembersListArg(uint limit = 1000, bool includeRemoved = false)
        {
            if (limit < 1 || limit > 1000)
                throw new ArgumentOutOfRangeException(nameof(limit), "Value should be between 1 and 1000");
            Limit = limit;
            IncludeRemoved = includeRemoved;
        }

        public uint Limit { get; }

        public bool IncludeRemoved { get; }
    }

    /// <summary>One page of members.</summary>
    public sealed class MembersListResult
    {
        public MembersListResult(IEnumerable<TeamMemberInfo> members, string cursor, bool hasMore)
        {
            Members = members.ToList();
            Cursor = cursor;
            HasMore = hasMore;
        }

        public IList<TeamMemberInfo> Members { get; }

        public string Cursor { get; }

        public bool HasMore { get; }
    }

    /// <summary>A member and the member's role in the team.</summary>
    public sealed class TeamMemberInfo
    {
        public TeamMemberInfo(TeamMemberProfile profile, AdminTier role)
        {
            Profile = profile;
            Role = role;
        }

        public TeamMemberProfile Profile { get; }

        public AdminTier Role { get; }
    }

    /// <summary>Admin rights of a member.</summary>
    public sealed class AdminTier : Union
    {
        public AdminTier(string tag) : base(tag) { }

        public bool IsTeamAdmin => Is("team_admin");
        public bool IsUserManagementAdmin => Is("user_management_admin");
        public bool IsSupportAdmin => Is("support_admin");
        public bool IsMemberOnly => Is("member_only");
    }

    /// <summary>A member's profile.</summary>
    public sealed class TeamMemberProfile
    {
        public string TeamMemberId { get; set; }
        public string AccountId { get; set; }
        public string Email { get; set; }
        public bool EmailVerified { get; set; }
        public string ExternalId { get; set; }
        public string MemberFolderId { get; set; }
        public string Status { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string DisplayName { get; set; }
        public IList<string> Groups { get; set; } = new List<string>();
    }

    /// <summary>Error of polling a groups job.</summary>
    public sealed class GroupsPollError : Union
    {
        public GroupsPollError(string tag) : base(tag) { }

        public bool IsInvalidAsyncJobId => Is("invalid_async_job_id");
        public bool IsInternalError => Is("internal_error");
        public bool IsOther => Is("other");
        public bool IsAccessDenied => Is("access_denied");
    }

    /// <summary>Error of members/list/continue.</summary>
    public sealed class MembersListContinueError : Union
    {
        public MembersListContinueError(string tag) : base(tag) { }

        public bool IsInvalidCursor => Is("invalid_cursor");
        public bool IsOther => Is("other");
    }

    /// <summary>The team's routes.</summary>
    public sealed class TeamTeamRoutes
    {
        private readonly DropboxTeamClient _client;

        internal TeamTeamRoutes(DropboxTeamClient client) { _client = client; }

        public Task<MembersListResult> MembersListAsync(MembersListArg membersListArg)
        {
            if (membersListArg == null) throw new ArgumentNullException(nameof(membersListArg));
            return Task.Run(() => Page(0, membersListArg.Limit, membersListArg.IncludeRemoved));
        }

        public Task<MembersListResult> MembersListAsync(uint limit = 1000, bool includeRemoved = false)
        {
            return MembersListAsync(new MembersListArg(limit, includeRemoved));
        }

        /// <summary>The next page; the cursor is the one of the page before.</summary>
        public Task<MembersListResult> MembersListContinueAsync(string cursor)
        {
            return Task.Run(() =>
            {
                var parts = (cursor ?? string.Empty).Split(':');
                if (parts.Length != 3 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var offset)
                    || !uint.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var limit))
                    throw new ApiException<MembersListContinueError>(new MembersListContinueError("invalid_cursor"));
                return Page(offset, limit, parts[2] == "1");
            });
        }

        private MembersListResult Page(int offset, uint limit, bool includeRemoved)
        {
            LocalDropbox.CheckToken(_client.AccessToken);
            var all = LocalDropbox.Members()
                .Where(m => includeRemoved || !string.Equals(m.Status, "removed", StringComparison.OrdinalIgnoreCase))
                .ToList();
            var page = all.Skip(offset).Take((int)limit).Select(LocalDropbox.ToInfo).ToList();
            var next = offset + page.Count;
            var hasMore = next < all.Count;
            var cursor = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", next, limit, includeRemoved ? 1 : 0);
            return new MembersListResult(page, cursor, hasMore);
        }
    }
}
