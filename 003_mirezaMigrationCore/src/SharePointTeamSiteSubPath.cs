/*
 * Team site sub-path options: Teams (0) or Sites (1).
 */
namespace mireza.Migration.Core
{
    public enum SharePointTeamSiteSubPath
    {
        Teams,
        Sites,
    }
}
