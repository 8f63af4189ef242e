using ProfMan;

namespace CloudConfig.Loaders
{
    /// <summary>
    /// Creates the ProfMan objects that the profile migrators read and change.
    /// </summary>
    public static class ProfManLoader
    {
        public static Profiles new_Profiles()
        {
            return new Profiles();
        }
    }
}
