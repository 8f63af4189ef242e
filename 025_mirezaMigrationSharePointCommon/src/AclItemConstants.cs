using mireza.Migration.Core;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>Scopes and separators of the ACL entries the exporters hand to the SharePoint importer.</summary>
    public static class AclItemConstants
    {
        /// <summary>Scope of the "special groups" entries (everyone, everyone except external users).</summary>
        public const string SpecialGroupsField = "specialgroups";

        /// <summary>Separates the roles of one entry when it carries more than one.</summary>
        public const string RoleRolesSeparator = ";";
    }

    /// <summary>Scopes written by the OneDrive (v1) permission reader.</summary>
    public static class OneDriveV1AclConstants
    {
        /// <summary>A sharing link for everyone in the organization (see OneDriveHelper.ResolveLinkKind).</summary>
        public const string RoleSharingLinkOrganizationField = "organization";
    }

    /// <summary>Scopes of anonymous sharing links by what they allow.</summary>
    public static class SharingLinksConstants
    {
        public const string View = "view";
        public const string Edit = "edit";
    }

    /// <summary>Claims as SharePoint Online writes them in login names.</summary>
    public static class ClaimsBuilder
    {
        /// <summary>The claim prefix of a member of the tenant's directory.</summary>
        public const string ClaimCsomLiteral = Constants.LoginClaims;
    }

    /// <summary>Log message formats shared by the SharePoint classes.</summary>
    public static class LoggingConstants
    {
        /// <summary>{0} the operation, {1} the exception message.</summary>
        public const string CommonException = "{0} failed: {1}";
    }
}
