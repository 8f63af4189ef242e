/*
 * Lists principal kinds as bit values 1, 2, 4 and 8; All is 15, the four OR-ed together.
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
