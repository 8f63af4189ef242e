namespace PoweredBy.Domain.Settings
{
    /// <summary>
    /// Marker of the settings of a migration service that are stored as JSON in the database (see
    /// ServiceSettingsManager): SecondaryServiceSettings and PrimaryServiceSettings built on it.
    /// </summary>
    public interface IServiceSettings
    {
    }
}
