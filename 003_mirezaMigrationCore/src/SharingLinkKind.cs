/*
 * Sharing link kinds, numbered 0 to 6; Uninitialized (0) marks an unset value.
 */
namespace mireza.Migration.Core
{
    public enum SharingLinkKind
    {
        Uninitialized = 0,
        Direct = 1,
        OrganizationView = 2,
        OrganizationEdit = 3,
        AnonymousView = 4,
        AnonymousEdit = 5,
        Flexible = 6
    }
}
