/*
 * Converts SharePoint client object model role and principal enums to the matching Core enums and
 * back. Four Map overloads are chosen by argument type, and they match values by member name
 * rather than by number, so the two enum families may number their members differently. Each
 * direction falls back to None for any value without a case, so conversion never throws. As a
 * result, an unknown input cannot be told apart from a real None.
 */
namespace mireza.Migration.SharePoint.Common
{
    public static class CSOMEnumMapper
    {
        /// <summary>
        /// Role values read from SharePoint go through here. A round trip through this overload and
        /// its inverse returns the original value for the nine named roles, and any other value
        /// comes back as None.
        /// </summary>
        public static Core.SharePointRoleType Map(Microsoft.SharePoint.Client.RoleType roleType)
        {
            switch (roleType)
            {
                case Microsoft.SharePoint.Client.RoleType.None:
                    return Core.SharePointRoleType.None;
                case Microsoft.SharePoint.Client.RoleType.Guest:
                    return Core.SharePointRoleType.Guest;
                case Microsoft.SharePoint.Client.RoleType.Reader:
                    return Core.SharePointRoleType.Reader;
                case Microsoft.SharePoint.Client.RoleType.Contributor:
                    return Core.SharePointRoleType.Contributor;
                case Microsoft.SharePoint.Client.RoleType.WebDesigner:
                    return Core.SharePointRoleType.WebDesigner;
                case Microsoft.SharePoint.Client.RoleType.Administrator:
                    return Core.SharePointRoleType.Administrator;
                case Microsoft.SharePoint.Client.RoleType.Editor:
                    return Core.SharePointRoleType.Editor;
                case Microsoft.SharePoint.Client.RoleType.Reviewer:
                    return Core.SharePointRoleType.Reviewer;
                case Microsoft.SharePoint.Client.RoleType.System:
                    return Core.SharePointRoleType.System;
                // Catches values outside the nine named roles, such as an integer cast to
                // RoleType, and returns None instead of throwing.
                default:
                    return Core.SharePointRoleType.None;
            }
        }
        /// <summary>
        /// Inverse of the overload above, with a one-to-one case list. Adding a role to either enum
        /// needs a case in both methods, or the new value collapses to None.
        /// </summary>
        public static Microsoft.SharePoint.Client.RoleType Map(Core.SharePointRoleType roleType)
        {
            switch (roleType)
            {
                case Core.SharePointRoleType.None:
                    return Microsoft.SharePoint.Client.RoleType.None;
                case Core.SharePointRoleType.Guest:
                    return Microsoft.SharePoint.Client.RoleType.Guest;
                case Core.SharePointRoleType.Reader:
                    return Microsoft.SharePoint.Client.RoleType.Reader;
                case Core.SharePointRoleType.Contributor:
                    return Microsoft.SharePoint.Client.RoleType.Contributor;
                case Core.SharePointRoleType.WebDesigner:
                    return Microsoft.SharePoint.Client.RoleType.WebDesigner;
                case Core.SharePointRoleType.Administrator:
                    return Microsoft.SharePoint.Client.RoleType.Administrator;
                case Core.SharePointRoleType.Editor:
                    return Microsoft.SharePoint.Client.RoleType.Editor;
                case Core.SharePointRoleType.Reviewer:
                    return Microsoft.SharePoint.Client.RoleType.Reviewer;
                case Core.SharePointRoleType.System:
                    return Microsoft.SharePoint.Client.RoleType.System;
                default:
                    return Microsoft.SharePoint.Client.RoleType.None;
            }
        }
        /// <summary>
        /// PrincipalType in the client library is a flag enum, and a case matches only an exact
        /// named value. A combination such as User with SecurityGroup, which is not itself a named
        /// member, reaches default and becomes None. The full set of flags matches All.
        /// </summary>
        public static Core.SharePointPrincipalType Map(Microsoft.SharePoint.Client.Utilities.PrincipalType principalType)
        {
            switch (principalType)
            {
                case Microsoft.SharePoint.Client.Utilities.PrincipalType.None:
                    return Core.SharePointPrincipalType.None;
                case Microsoft.SharePoint.Client.Utilities.PrincipalType.All:
                    return Core.SharePointPrincipalType.All;
                case Microsoft.SharePoint.Client.Utilities.PrincipalType.DistributionList:
                    return Core.SharePointPrincipalType.DistributionList;
                case Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup:
                    return Core.SharePointPrincipalType.SecurityGroup;
                case Microsoft.SharePoint.Client.Utilities.PrincipalType.SharePointGroup:
                    return Core.SharePointPrincipalType.SharePointGroup;
                case Microsoft.SharePoint.Client.Utilities.PrincipalType.User:
                    return Core.SharePointPrincipalType.User;
                default:
                    return Core.SharePointPrincipalType.None;
            }
        }
        /// <summary>
        /// Mirrors the overload above case for case, so the same six named values survive a round
        /// trip unchanged.
        /// </summary>
        public static Microsoft.SharePoint.Client.Utilities.PrincipalType Map(Core.SharePointPrincipalType principalType)
        {
            switch (principalType)
            {
                case Core.SharePointPrincipalType.None:
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.None;
                case Core.SharePointPrincipalType.All:
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.All;
                case Core.SharePointPrincipalType.DistributionList:
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.DistributionList;
                case Core.SharePointPrincipalType.SecurityGroup:
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup;
                case Core.SharePointPrincipalType.SharePointGroup:
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.SharePointGroup;
                case Core.SharePointPrincipalType.User:
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.User;
                // Unlisted Core values also end up as None, so the caller cannot distinguish them
                // from an explicit None.
                default:
                    return Microsoft.SharePoint.Client.Utilities.PrincipalType.None;
            }
        }
    }
}
