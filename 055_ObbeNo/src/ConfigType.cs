/// <summary>
/// The kinds of configuration the database's DeleteParentConfigurationWithAllRelatedData removes
/// (its p_configurationType).
/// </summary>
internal static class ConfigType
{
    /// <summary>
    /// A migration configuration (batch) with all its related data.
    /// </summary>
    public const int Configuration = 0;
}
