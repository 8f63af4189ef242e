using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Builds unique identifiers and addresses for groups, their members and aliases.
    /// </summary>
    public static class GroupHelper
    {
        /// <summary>
        /// Gets the group item unique id.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <returns></returns>
        public static string GetGroupItemId(string groupId)
        {
            return $"{groupId}_{MessageType.Group.ToString()}";
        }

        /// <summary>
        /// Gets the group item unique id.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="groupType">Type of the group.</param>
        /// <returns></returns>
        public static string GetGroupItemId(string groupId, string groupType)
        {

            if (!string.IsNullOrEmpty(groupType))
            {
                // The separator is added only for a non-empty type, so a null or empty type gives
                // the same id as the one-argument overload.
                groupType = $"_{groupType}";
            }

            return $"{groupId}_{MessageType.Group.ToString()}{groupType}";
        }

        /// <summary>
        /// Generates the google groups item unique identifier.
        /// </summary>
        /// <param name="groupId">The group Google identifier.</param>
        /// <param name="memberId">The member Google identifier.</param>
        /// <param name="memberType">Type of the member.</param>
        /// <param name="memberStatus">The member status.</param>
        /// <param name="includeMemberType"></param>
        /// <returns></returns>
        public static string GetGroupMemberItemId(string groupId, string memberId,
            string memberType, string memberStatus, bool includeMemberType = false)
        {
            string memberTypeIdCheck = string.Empty;
            if (includeMemberType)
            {
                memberTypeIdCheck = $"_{memberType}";
            }
            // Without a member id, every member sharing type and status gets the same item id, so
            // history cannot tell them apart.
            if (string.IsNullOrEmpty(memberId))
            {
                return $"{groupId}_{memberType}_{memberStatus}_{MessageType.GroupMember.ToString()}";
            }
            return $"{groupId}_{memberId}{memberTypeIdCheck}_{MessageType.GroupMember.ToString()}";
        }

        /// <summary>
        /// Gets the group alias unique id.
        /// </summary>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="alias">The alias.</param>
        /// <returns></returns>
        public static string GetGroupAliasId(string groupId, string alias)
        {
            return $"{groupId}_{alias}_Alias";
        }

        /// <summary>
        /// Gets the group Google Workspace email address.
        /// </summary>
        /// <param name="groupImportId">The group import identifier.</param>
        /// <param name="importDomain">The import domain.</param>
        /// <returns></returns>
        public static string GetGroupId(string groupImportId, string importDomain)
        {
            // A null import id throws here.
            if (groupImportId.IndexOf('@') > -1)
            {
                // A valid address is kept as is, so its domain is not swapped for the import
                // domain; only an invalid one with an '@' is rebuilt from its name part.
                if (StringUtil.IsValidEmail(groupImportId) == false)
                {
                    var emailNamePart = StringUtil.GetEmailNamePart(groupImportId);
                    if (!string.IsNullOrWhiteSpace(emailNamePart))
                    {
                        groupImportId = $"{emailNamePart}@{importDomain}";
                    }
                }
            }
            else
            {
                if (StringUtil.IsValidEmail(groupImportId) == false)
                {
                    groupImportId = $"{groupImportId}@{importDomain}";
                }
            }
            return groupImportId;
        }
    }
}
