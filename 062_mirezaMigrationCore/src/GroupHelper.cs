/*
 * Builds the string ids that migration history records for groups, group members and group
 * aliases. Also turns a group import id into an address on the import domain.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    public static class GroupHelper
    {
        public static string GetGroupItemId(string groupId)
        {
            return string.Format("{0}_{1}", groupId, MessageType.Group);
        }

        public static string GetGroupItemId(string groupId, string groupType)
        {
            // An empty groupType adds nothing, so the result then equals the one-argument
            // overload.
            if (!string.IsNullOrEmpty(groupType))
            {
                groupType = "_" + groupType;
            }
            return string.Format("{0}_{1}{2}", groupId, MessageType.Group, groupType);
        }

        public static string GetGroupMemberItemId(string groupId, string memberId, string memberType, string memberStatus, bool includeMemberType = false)
        {
            string memberTypeTemp = string.Empty;

            if (includeMemberType)
            {
                memberTypeTemp = "_" + memberType;
            }

            // Without a member id, the member type and status stand in for it. With one, the
            // status is left out, and the type is added only when includeMemberType is set.
            if (string.IsNullOrEmpty(memberId))
            {
                return string.Format("{0}_{1}_{2}_{3}", groupId, memberType, memberStatus, MessageType.GroupMember);
            }
            return string.Format("{0}_{1}{2}_{3}", groupId, memberId, memberTypeTemp, MessageType.GroupMember);
        }

        public static string GetGroupAliasId(string groupId, string alias)
        {
            return groupId + "_" + alias + "_GroupAlias";
        }

        /// <summary>
        /// Gets or Builds the Target Group ImportId
        /// </summary>
        /// <param name="groupImportId">ImportId of Source MemberId</param>
        /// <param name="importDomain">Import Domain。</param>
        /// <returns></returns>
        public static string GetGroupId(string groupImportId, string importDomain)
        {
            // A null id throws here. Ids that IsValidEmail accepts pass through unchanged. A bare
            // id without '@' gets '@' plus the import domain appended. An invalid id containing
            // '@' keeps its local part on the import domain, if that part is not blank.
            if (groupImportId.IndexOf('@') > -1)
            {
                if (!StringUtil.IsValidEmail(groupImportId))
                {
                    var localPart = StringUtil.GetEmailNamePart(groupImportId);
                    if (!string.IsNullOrWhiteSpace(localPart))
                    {
                        groupImportId = localPart + "@" + importDomain;
                    }
                }
            }
            else
            {
                if (!StringUtil.IsValidEmail(groupImportId))
                {
                    groupImportId = groupImportId + "@" + importDomain;
                }
            }
            return groupImportId;
        }
    }
}
