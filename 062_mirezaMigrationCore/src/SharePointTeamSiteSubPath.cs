/*
 * Lists two site path segments; Teams is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum SharePointTeamSiteSubPath
    {
        Teams,
        Sites
    }
}
