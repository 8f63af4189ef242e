namespace PoweredBy.Domain.Constants
{
    /// <summary>
    /// Localization keys of the configuration upload notifications (ConfigurationToConnectionHelper).
    /// The texts come from the localization tables; a key they lack is shown as given.
    /// </summary>
    public static class StringKeys
    {
        public const string Error = "Error";
        public const string ProjectNotFound = "ProjectNotFound";
        public const string ConfigurationCreationFailed = "ConfigurationCreationFailed";
        public const string ConfigurationCreationInArchivedProject = "ConfigurationCreationInArchivedProject";
        public const string ConfigurationMigratedFromNotSupported = "ConfigurationMigratedFromNotSupported";
        public const string ConfigurationItemsCreateFailed = "ConfigurationItemsCreateFailed";
    }
}
