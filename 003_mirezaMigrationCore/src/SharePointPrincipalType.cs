/*
 * Principal kinds as bit values; All is 15, which is 1, 2, 4 and 8 combined.
 */
namespace mireza.Migration.Core
{
    public enum SharePointPrincipalType
    {
        None = 0,
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = 15
    }
}
