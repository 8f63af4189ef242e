/*
 * Lists sharing link kinds numbered 0 to 6 by position; Uninitialized is 0 and so the default.
 */
namespace mireza.Migration.Core
{
    public enum SharingLinkKind
    {
        Uninitialized,

        Direct,

        OrganizationView,

        OrganizationEdit,

        AnonymousView,

        AnonymousEdit,

        Flexible
    }
}
