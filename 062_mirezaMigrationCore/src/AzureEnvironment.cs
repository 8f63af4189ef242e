namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum AzureEnvironment
    {
        AzureChina,
        AzureCloud,
        AzureCloudGcc,
        AzureGermany,
        AzurePPE,
        AzureUSGovernment,
        AzureUsGovernment,
        AzureUsGovernmentInternal,
        CommonAzure,
        Enterprise,
        Germany,
        GermanyAzure,
        Production,
        USGovDODEnvironment,
        USGovEnvironment,
        USGovHighEnvironment,
        USGovernment,
        USGovernmentDOD,
        USGovernmentHigh
    }
}
