namespace mireza.Migration.Core
{
    /// <summary>
    /// The part of the configuration that a ConfigurationError is about.
    /// </summary>
    public enum ConfigurationErrorSection
    {
        GeneralSettings,
        SourcePlatform,
        DestinationPlatform,
        TransferItems,
        Results,
        License,
        Start
    }
}
