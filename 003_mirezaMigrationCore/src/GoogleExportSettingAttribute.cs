namespace mireza.Migration.Core
{
    /// <summary>
    /// This class represents a configuration value specific for the Google Export connector.
    /// </summary>
    public class GoogleExportSettingAttribute : ConfigurationAttribute
    {
        /// <summary>
        /// Marks a configuration value that belongs to the Google Export connector.
        /// </summary>
        public GoogleExportSettingAttribute()
        {
        }
    }
}
