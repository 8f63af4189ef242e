// Stand-in for the Dropbox.Api library: where the stand-in keeps a team on this machine.
//   <StandInDataFolder>/Dropbox/members.json     the team's members (array of MemberRecord)
//   <StandInDataFolder>/Dropbox/tokens.json      the access tokens that the team accepts (array of
//                                               strings; when the file is absent any token is taken)
//   <StandInDataFolder>/Dropbox/namespaces/<id>/ the files of each namespace (member folders,
//                                               shared and team folders)
// A file's id is "id:" followed by its path in its namespace.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dropbox.Api.Team;
using Newtonsoft.Json;
using StandIns;

namespace Dropbox.Api
{
    internal static class LocalDropbox
    {
        private const string MembersFile = "Dropbox/members.json";
        private const string TokensFile = "Dropbox/tokens.json";

        /// <summary>One member as kept in members.json.</summary>
        internal sealed class MemberRecord
        {
            [JsonProperty("team_member_id")] public string TeamMemberId { get; set; }
            [JsonProperty("account_id")] public string AccountId { get; set; }
            [JsonProperty("email")] public string Email { get; set; }
            [JsonProperty("email_verified")] public bool EmailVerified { get; set; }
            [JsonProperty("external_id")] public string ExternalId { get; set; }
            [JsonProperty("member_folder_id")] public string MemberFolderId { get; set; }
            [JsonProperty("status")] public string Status { get; set; }
            [JsonProperty("given_name")] public string GivenName { get; set; }
            [JsonProperty("surname")] public string Surname { get; set; }
            [JsonProperty("role")] public string Role { get; set; }
            [JsonProperty("groups")] public List<string> Groups { get; set; }
        }

        public static string Root => Path.Combine(StandInStore.Folder, "Dropbox");

        public static List<MemberRecord> Members() => StandInStore.Load<List<MemberRecord>>(MembersFile);

        /// <summary>Refuses a token that the team does not accept.</summary>
        public static void CheckToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                throw new AuthException(new Auth.AuthError("invalid_access_token"));
            if (!File.Exists(Path.Combine(StandInStore.Folder, TokensFile)))
                return;
            var tokens = StandInStore.Load<List<string>>(TokensFile);
            if (!tokens.Contains(token))
                throw new AuthException(new Auth.AuthError("invalid_access_token"));
        }

        /// <summary>The member with the given team member id, or an error as the API gives it.</summary>
        public static MemberRecord RequireMember(string token, string teamMemberId)
        {
            CheckToken(token);
            var member = Members().FirstOrDefault(m => string.Equals(m.TeamMemberId, teamMemberId, StringComparison.Ordinal));
            if (member == null)
                throw new AuthException(new Auth.AuthError("invalid_select_user"), "invalid_select_user: " + teamMemberId);
            if (string.Equals(member.Status, "suspended", StringComparison.OrdinalIgnoreCase))
                throw new AuthException(new Auth.AuthError("user_suspended"));
            return member;
        }

        public static bool IsAdmin(MemberRecord member) =>
            string.Equals(member.Role, "team_admin", StringComparison.OrdinalIgnoreCase);

        public static TeamMemberInfo ToInfo(MemberRecord m)
        {
            var profile = new TeamMemberProfile
            {
                TeamMemberId = m.TeamMemberId,
                AccountId = m.AccountId,
                Email = m.Email,
                EmailVerified = m.EmailVerified,
                ExternalId = m.ExternalId,
                MemberFolderId = m.MemberFolderId,
                Status = string.IsNullOrEmpty(m.Status) ? "active" : m.Status,
                GivenName = m.GivenName,
                Surname = m.Surname,
                DisplayName = string.Join(" ", new[] { m.GivenName, m.Surname }.Where(s => !string.IsNullOrEmpty(s))),
                Groups = m.Groups ?? new List<string>()
            };
            return new TeamMemberInfo(profile, new AdminTier(string.IsNullOrEmpty(m.Role) ? "member_only" : m.Role));
        }

        public static string NamespaceFolder(string namespaceId)
        {
            if (string.IsNullOrEmpty(namespaceId) || namespaceId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || namespaceId.Contains(".."))
                throw new HttpException(400, "Invalid path root: " + namespaceId);
            return Path.Combine(Root, "namespaces", namespaceId);
        }

        /// <summary>The local file of a path ("/a/b.txt") or id ("id:/a/b.txt"); null if none.</summary>
        public static string ResolveFile(string namespaceFolder, string path)
        {
            if (path.StartsWith("id:", StringComparison.Ordinal))
                path = path.Substring(3);
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts.Any(p => p == ".." || p == "."))
                return null;
            var current = namespaceFolder;
            foreach (var part in parts)
            {
                if (!Directory.Exists(current))
                    return null;
                // Dropbox paths are case-insensitive.
                var next = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                if (next == null)
                    return null;
                current = next;
            }
            return File.Exists(current) ? current : null;
        }

        public static string RelativePath(string namespaceFolder, string file)
        {
            var relative = file.Substring(namespaceFolder.TrimEnd(Path.DirectorySeparatorChar).Length);
            return relative.Replace(Path.DirectorySeparatorChar, '/');
        }

        public static string IdOf(string relativePath) => "id:" + relativePath;

        /// <summary>Dropbox's content hash: SHA-256 of the SHA-256 of each 4 MiB block, in hex.</summary>
        public static string ContentHash(byte[] content)
        {
            const int block = 4 * 1024 * 1024;
            using (var outer = SHA256.Create())
            using (var inner = SHA256.Create())
            {
                var blockHashes = new List<byte>();
                for (var offset = 0; offset < content.Length; offset += block)
                    blockHashes.AddRange(inner.ComputeHash(content, offset, Math.Min(block, content.Length - offset)));
                var hash = outer.ComputeHash(blockHashes.ToArray());
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
