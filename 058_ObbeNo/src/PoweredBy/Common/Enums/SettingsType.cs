namespace PoweredBy.Common.Enums
{
    /// <summary>
    /// Which settings group a configuration value or settings file belongs to: the side of the
    /// migration (Source, Destination, Export, Import, In, Out), the general groups, and the groups
    /// of tools and files.
    /// </summary>
    public enum SettingsType
    {
        Source,
        Destination,
        GeneralSettings,
        General,
        Export,
        Import,
        EXPORT,
        IMPORT,
        In,
        Out,
        Data,
        DecryptionOptions,
        ExpressSetup,
        FileUploader,
        Install,
        Job,
        Local,
        MigrationSettings,
        Tool,
        ZenroVoApiBasic
    }
}
