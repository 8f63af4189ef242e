namespace PoweredBy.Common.Models
{
    /// <summary>
    /// How a configuration is deleted; the number goes to
    /// IConfigurationRepository.DeleteParentConfigurationWithAllRelatedData as its int.
    /// 0 (what the automation API passes) deletes the configuration with all its related data.
    /// </summary>
    public enum DeleteConfigurationType
    {
        AllRelatedData = 0
    }
}
