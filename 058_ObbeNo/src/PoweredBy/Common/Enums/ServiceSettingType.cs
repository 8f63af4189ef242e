namespace PoweredBy.Common.Enums
{
    /// <summary>
    /// Which service a stored settings row is for: the primary service, the defaults every
    /// secondary service starts from, or one secondary service's own settings.
    /// </summary>
    public enum ServiceSettingType
    {
        PrimaryService,
        SecondaryServiceDefaults,
        SecondaryServiceIndividual
    }
}
