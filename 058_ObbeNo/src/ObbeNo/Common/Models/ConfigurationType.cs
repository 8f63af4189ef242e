namespace PoweredBy.Common.Models
{
    /// <summary>
    /// The kind of a stored configuration (project): the default one, the primary one of a group
    /// and the parent and child ones, application bundles, migrations, and configurations uploaded
    /// in the legacy file format.
    /// </summary>
    public enum ConfigurationType
    {
        None,
        Default,
        Primary,
        Parent,
        Child,
        Group,
        ApplicationBundles,
        Migration,
        UploadLegacyConfiguration
    }
}
