/*
 * License kinds; the two trial variants have their own numbers, 3 and 4.
 */
namespace mireza.Migration.Core.LicenseV2
{
    public enum LicenseType
    {
        None = 0,
        Standard = 1,
        Flamingo = 2,
        StandardTrial = 3,
        FlamingoTrial = 4,
    }
}
