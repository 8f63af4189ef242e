/*
 * Lists language choices numbered 0 to 4 by position, so English is the default.
 */
namespace mireza.Migration.Core
{
    public enum LanguagePreference
    {
        English,
        German,
        Swedish,
        Finnish,
        Custom1
    }
}
