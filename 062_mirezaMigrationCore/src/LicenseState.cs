/*
 * Lists license outcomes numbered by position; Demo comes first, so it is the default value 0.
 */
namespace mireza.Migration.Core
{
    public enum LicenseState
    {
        Demo,
        Valid,
        Expired,
        InvalidVersion,
        InvalidPlatform,
        InvalidDomain
    }
}
