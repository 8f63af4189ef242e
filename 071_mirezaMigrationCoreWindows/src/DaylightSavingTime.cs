/*
 * Two-valued flag telling whether daylight saving time applies, stored as 0 or 1.
 */
namespace mireza.Migration.Core.Windows
{
    public enum DaylightSavingTime
    {
        Off = 0,
        On = 1
    }
}
