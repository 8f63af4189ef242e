/*
 * Translates permission roles between the RoleDefId enum and the OneDriveRoleDef role strings,
 * with separate mappings for Google sources and Google shared drives, and parses role and
 * principal names from SharePoint 2007 data. GetRoleSharePoint2007 tries known lowercase names
 * first and otherwise maps a permission mask through GetRoleDef. GetHighestRoleSharePoint2007
 * applies it to each entry of a comma-separated list and keeps the best by RoleRank.
 */
using mireza.Migration.Core.OneDriveSharePoint;
using System;

namespace mireza.Migration.SharePoint.Common
{
    public static class OneDriveAclHelper
    {
        public static string GetRoleDef(RoleDefId aclRole, bool isGoogle, bool overrideAcl, bool isGoogleSharedDrive)
        {
            // The override wins over both Google checks and returns the enum name, as the
            // non-Google path does.
            if (overrideAcl)
            {
                return aclRole.ToString();
            }

            // The shared-drive mapping applies only when the source is Google too; a shared-drive
            // flag alone falls through to the plain mapping.
            if (isGoogle && isGoogleSharedDrive)
            {
                return GetRoleDefOrganisationDrive(aclRole);
            }

            return GetRoleDef(aclRole, isGoogle);
        }

        private static string GetRoleDef(RoleDefId aclRole, bool isGoogle)
        {
            if (!isGoogle)
            {
                return aclRole.ToString();
            }

            // Google mapping: Read, Design and Viewer give FoRead, Contribute and Edit give
            // FoContribute, and any value without a case returns null.
            switch (aclRole)
            {
                case RoleDefId.Read:
                case RoleDefId.Design:
                    return OneDriveRoleDef.FoRead;
                case RoleDefId.Contribute:
                case RoleDefId.Edit:
                    return OneDriveRoleDef.FoContribute;
                case RoleDefId.FullControl:
                    // isGoogle is already true at this point, so FullControl also gives
                    // FoContribute rather than Owner.
                    if (isGoogle)
                    {
                        return OneDriveRoleDef.FoContribute;
                    }
                    else
                    {
                        return OneDriveRoleDef.Owner;
                    }
                case RoleDefId.Viewer:
                    return OneDriveRoleDef.FoRead;
            }

            return null;
        }

        //Organisation drives are Google Drive Shared Drives with forced ownership
        private static string GetRoleDefOrganisationDrive(RoleDefId aclRole)
        {
            // Unlike the plain Google mapping, Design and Edit give FoContributeGoogle and
            // FullControl gives Owner.
            switch (aclRole)
            {
                case RoleDefId.Read:
                    return OneDriveRoleDef.FoRead;
                case RoleDefId.Design:
                case RoleDefId.Edit:
                    return OneDriveRoleDef.FoContributeGoogle;
                case RoleDefId.Contribute:
                    return OneDriveRoleDef.FoContribute;
                case RoleDefId.FullControl:
                    return OneDriveRoleDef.Owner;
                case RoleDefId.Viewer:
                    return OneDriveRoleDef.FoRead;
            }

            return null;
        }

        public static RoleDefId GetRoleDef(string aclRole)
        {
            // Reverse mapping: the Google and non-Google variants of a role collapse to the same
            // RoleDefId, so FoReadGoogle reads back as Read just like FoRead.
            if (aclRole == OneDriveRoleDef.FoRead || aclRole == OneDriveRoleDef.FoReadGoogle)
            {
                return RoleDefId.Read;
            }
            else if (aclRole == OneDriveRoleDef.FoContribute || aclRole == OneDriveRoleDef.FoContributeGoogle)
            {
                return RoleDefId.Contribute;
            }
            else if (aclRole == OneDriveRoleDef.Owner)
            {
                return RoleDefId.FullControl;
            }
            else if (Enum.TryParse(aclRole, out RoleDefId aclId))
            {
                return aclId;
            }
            return default;
        }

        public static string GetRoleSharePoint2007(string aclRole, int permMask, bool isGoogle, bool isGoogleSharedDrive, bool overrideAcl = false)
        {
            // Only exact lowercase names match here, so callers lowercase first, as
            // GetHighestRoleSharePoint2007 does.
            switch (aclRole)
            {
                case "read":
                case "design":
                    return OneDriveRoleDef.FoRead;
                case "contribute":
                    return OneDriveRoleDef.FoContribute;
                case "full control":
                    return OneDriveRoleDef.Owner;
            }

            try
            {
                // The mask is cast straight to RoleDefId, so a number with no enum member still
                // goes through GetRoleDef, where the Google mappings return null for it.
                var role = GetRoleDef((RoleDefId)permMask, isGoogle, overrideAcl, isGoogleSharedDrive);

                // Only FoContribute, FoRead and Owner pass; FoContributeGoogle and enum names from
                // the non-Google path end as an empty string, and so does null, via the exception
                // the catch swallows.
                if (role.Equals(OneDriveRoleDef.FoContribute) || role.Equals(OneDriveRoleDef.FoRead) || role.Equals(OneDriveRoleDef.Owner))
                {
                    return role;
                }
            }
            catch { }

            return string.Empty;
        }

        public static Microsoft.SharePoint.Client.Utilities.PrincipalType GetPrincipalType2007(string principalType)
        {
            if (!string.IsNullOrEmpty(principalType))
            {
                principalType = principalType.ToLower();
            }

            // A null type skips lowercasing and reaches the default case, so it throws like any
            // unknown name; group and securitygroup both map to SecurityGroup.
            switch (principalType)
            {
                case "user":
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.User;

                case "group":
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup;

                case "securitygroup":
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup;

                case "distributionlist":
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.DistributionList;

                case "sharepointgroup":
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.SharePointGroup;

                case "all":
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.All;

                default:
                    throw new ArgumentOutOfRangeException("principalType", principalType);
            }
        }

        public static int GetRoleDefinitionId2007(string roleDefinitionId)
        {
            if (!string.IsNullOrEmpty(roleDefinitionId))
            {
                roleDefinitionId = roleDefinitionId.ToLower();
            }

            // Maps the lowercase name to the enum's integer value; none gives 0, and null or an
            // unknown name throws.
            switch (roleDefinitionId)
            {
                case "full control":
                    return (int)RoleDefId.FullControl;

                case "design":
                    return (int)RoleDefId.Design;

                case "contribute":
                    return (int)RoleDefId.Contribute;

                case "read":
                    return (int)RoleDefId.Read;

                case "view only":
                    return (int)RoleDefId.Viewer;

                case "edit":
                    return (int)RoleDefId.Edit;

                case "limited access":
                    return (int)RoleDefId.LimitedAccess;

                case "none":
                    return 0;
            }

            throw new ArgumentOutOfRangeException(roleDefinitionId);
        }

        /// <summary>
        /// Roles come as a comma-separated list such as "Read, Contribute"; every entry is mapped
        /// and the highest resulting role is returned.
        /// </summary>
        public static string GetHighestRoleSharePoint2007(string roles, bool isGoogle, bool isGoogleSharedDrive)
        {
            if (string.IsNullOrEmpty(roles))
            {
                return string.Empty;
            }

            var assignedRoles = roles.Split(',');
            var highest = string.Empty;

            for (int i = 0; i < assignedRoles.Length; i++)
            {
                // Each entry is trimmed and lowercased and passed with mask 0. For "Read,
                // Contribute", read gives FoRead (rank 1) and contribute gives FoContribute (rank
                // 2), so FoContribute is returned.
                var role = OneDriveAclHelper.GetRoleSharePoint2007(assignedRoles[i].Trim().ToLower(), 0, isGoogle, isGoogleSharedDrive);
                // The strict comparison keeps the first of equal-ranked roles, and an entry
                // ranking 0 never replaces the initial empty string.
                if (RoleRank(role) > RoleRank(highest))
                {
                    highest = role;
                }
            }

            return highest;
        }

        private static int RoleRank(string role)
        {
            // Ranks only the three roles GetRoleSharePoint2007 can return; Google variants and the
            // empty string rank 0.
            if (role == OneDriveRoleDef.Owner) return 3;
            if (role == OneDriveRoleDef.FoContribute) return 2;
            if (role == OneDriveRoleDef.FoRead) return 1;
            return 0;
        }
    }
}
