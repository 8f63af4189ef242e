using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Dropbox.Models.V2;

namespace mireza.Migration.Dropbox
{
    /// <summary>
    /// Dropbox Read Service: choosing the member that the other calls act for.
    /// </summary>
    public partial class DropboxServiceReader
    {
        /// <summary>
        /// Chooses the team member by email and loads the team's members. When getRootPathInfo is
        /// set (the member owns the team folders), the reads act through the export admin and the
        /// account's root namespace is read, which tells whether the team uses team spaces.
        /// </summary>
        /// <param name="email">The member's email.</param>
        /// <param name="getRootPathInfo">True for the team folder owner.</param>
        public void SetUp(string email, bool getRootPathInfo)
        {
            ThrowIf.Argument.IsEmpty(email, nameof(email));
            Log.Debug("Dropbox Read Service - set up for {0}, root path info {1}", email, getRootPathInfo);

            var profile = GetTeamMemberInfo(email)?
                .Where(p => p?.UserProfile != null)
                .Select(p => p.UserProfile)
                .FirstOrDefault();
            if (profile == null || string.IsNullOrEmpty(profile.TeamMemberId))
            {
                throw new DropboxNotFoundException($"Could not find the team member '{email}' in the Dropbox team.");
            }

            _userId = email;
            _userTeamMemberProfile = profile;
            _userTeamMemberId = profile.TeamMemberId;
            _isTeamOwner = getRootPathInfo;

            // Team member id -> email, used to name the members of shared items; display names are
            // the names of the members' own folders at the root of a team space.
            var members = GetTeamList().Where(m => m?.Profile?.TeamMemberId != null).ToList();
            _teamUsers = new Dictionary<string, string>();
            foreach (var member in members)
            {
                _teamUsers[member.Profile.TeamMemberId] = member.Profile.Email;
            }
            _teamMemberNames = members.Select(m => m.Profile.Name?.DisplayName)
                .Where(n => !string.IsNullOrEmpty(n))
                .Distinct()
                .ToList();

            _adminTeamMemberId = null;
            _currentAccountRootInfo = null;
            _isTeamSpaceAccount = false;
            if (!getRootPathInfo)
            {
                return;
            }

            // The admin reads on the owner's behalf; without a configured admin the owner does.
            var adminEmail = _configuration.DropboxAdminEmailExport;
            var admin = string.IsNullOrEmpty(adminEmail)
                ? null
                : members.FirstOrDefault(m => adminEmail.Equals(m.Profile.Email, StringComparison.OrdinalIgnoreCase));
            _adminTeamMemberId = admin?.Profile.TeamMemberId ?? _userTeamMemberId;

            _currentAccountRootInfo = GetCurrentUserRootData(_adminTeamMemberId);
            _isTeamSpaceAccount = _currentAccountRootInfo != null
                && "team".Equals(_currentAccountRootInfo.Tag, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(_currentAccountRootInfo.root_namespace_id, _currentAccountRootInfo.home_namespace_id, StringComparison.Ordinal);
            Log.Debug("Dropbox Read Service - admin {0}, team space account {1}", _adminTeamMemberId, _isTeamSpaceAccount);
        }
    }
}
