/*
 * Converts role and principal types in both directions between the SharePoint client object model
 * enums and the internal SharePoint enums, pairing members by name. Every overload uses an
 * explicit switch, and any value it does not list falls back to None. A round trip therefore keeps
 * the listed members but turns any other value into None.
 */
using mireza.Migration.Core;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Maps SharePoint client role and principal types to the internal
    /// types and back.
    /// </summary>
    public static class CSOMEnumMapper
    {
        /// <summary>
        /// Turns a client role into the internal role; each of the nine listed members maps to the
        /// internal member with the same name.
        /// </summary>
        public static SharePointRoleType Map(RoleType roleType)
        {
            switch (roleType)
            {
                case RoleType.None:
                    return SharePointRoleType.None;
                case RoleType.Guest:
                    return SharePointRoleType.Guest;
                case RoleType.Reader:
                    return SharePointRoleType.Reader;
                case RoleType.Contributor:
                    return SharePointRoleType.Contributor;
                case RoleType.WebDesigner:
                    return SharePointRoleType.WebDesigner;
                case RoleType.Administrator:
                    return SharePointRoleType.Administrator;
                case RoleType.Editor:
                    return SharePointRoleType.Editor;
                case RoleType.Reviewer:
                    return SharePointRoleType.Reviewer;
                case RoleType.System:
                    return SharePointRoleType.System;
                // A value outside the listed members becomes None instead of throwing, so the
                // result cannot be told apart from a real None.
                default:
                    return SharePointRoleType.None;
            }
        }

        /// <summary>
        /// Inverse of the role overload above: the same nine members map back, so Map(Map(x))
        /// returns x for each of them.
        /// </summary>
        public static RoleType Map(SharePointRoleType roleType)
        {
            switch (roleType)
            {
                case SharePointRoleType.None:
                    return RoleType.None;
                case SharePointRoleType.Guest:
                    return RoleType.Guest;
                case SharePointRoleType.Reader:
                    return RoleType.Reader;
                case SharePointRoleType.Contributor:
                    return RoleType.Contributor;
                case SharePointRoleType.WebDesigner:
                    return RoleType.WebDesigner;
                case SharePointRoleType.Administrator:
                    return RoleType.Administrator;
                case SharePointRoleType.Editor:
                    return RoleType.Editor;
                case SharePointRoleType.Reviewer:
                    return RoleType.Reviewer;
                case SharePointRoleType.System:
                    return RoleType.System;
                default:
                    return RoleType.None;
            }
        }

        /// <summary>
        /// Six members are matched, with All treated as a member of its own; for example
        /// PrincipalType.User gives SharePointPrincipalType.User.
        /// </summary>
        public static SharePointPrincipalType Map(PrincipalType principalType)
        {
            switch (principalType)
            {
                case PrincipalType.None:
                    return SharePointPrincipalType.None;
                case PrincipalType.SecurityGroup:
                    return SharePointPrincipalType.SecurityGroup;
                case PrincipalType.SharePointGroup:
                    return SharePointPrincipalType.SharePointGroup;
                case PrincipalType.DistributionList:
                    return SharePointPrincipalType.DistributionList;
                case PrincipalType.All:
                    return SharePointPrincipalType.All;
                case PrincipalType.User:
                    return SharePointPrincipalType.User;
                // Any other value, such as a combination of members that is not All itself, yields
                // None.
                default:
                    return SharePointPrincipalType.None;
            }
        }

        /// <summary>
        /// Inverse of the principal overload above; a value outside the six listed members becomes
        /// PrincipalType.None.
        /// </summary>
        public static PrincipalType Map(SharePointPrincipalType principalType)
        {
            switch (principalType)
            {
                case SharePointPrincipalType.None:
                    return PrincipalType.None;
                case SharePointPrincipalType.SecurityGroup:
                    return PrincipalType.SecurityGroup;
                case SharePointPrincipalType.SharePointGroup:
                    return PrincipalType.SharePointGroup;
                case SharePointPrincipalType.DistributionList:
                    return PrincipalType.DistributionList;
                case SharePointPrincipalType.All:
                    return PrincipalType.All;
                case SharePointPrincipalType.User:
                    return PrincipalType.User;
                default:
                    return PrincipalType.None;
            }
        }
    }
}
