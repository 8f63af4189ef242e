using System.Configuration;

namespace mireza.Common.Utils
{
    /// <summary>
    /// Which database this installation keeps its platform data in: the appSettings entry
    /// "DatabaseProvider", else the environment variable MIREZA_DATABASE_PROVIDER (names of
    /// mireza.Common.DatabaseProvider, not case sensitive), else PostgreSQL, the platform
    /// database the installer sets up.
    /// </summary>
    public static class ConfigurationDatabaseProvider
    {
        public const string SettingName = "DatabaseProvider";
        public const string EnvironmentVariableName = "MIREZA_DATABASE_PROVIDER";

        public static DatabaseProvider GetDatabaseProvider()
        {
            string value = null;
            try
            {
                value = ConfigurationManager.AppSettings[SettingName];
            }
            catch (ConfigurationErrorsException)
            {
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                value = Environment.GetEnvironmentVariable(EnvironmentVariableName);
            }

            return !string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out DatabaseProvider provider)
                ? provider
                : DatabaseProvider.PostgreSql;
        }
    }
}
