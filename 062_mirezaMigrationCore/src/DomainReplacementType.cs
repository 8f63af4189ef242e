namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum DomainReplacementType
    {
        Acl,
        AdminOnAuthenticatedScope,
        All,
        AllMatchingIdentities,
        Appointment,
        AttributeMask,
        Contact,
        DefaultImportDomain,
        Document,
        Email,
        EmailAddress,
        Export,
        ExportToImport,
        General,
        IMPORT,
        ImportIncludesExport,
        OwnerFullDocument,
        PreReplacement,
        ReplaceDestination,
        ReplaceIfEmpty,
        Site,
        Target,
        Task,
        Team,
        ToSecondaryDomainWhenUserMigratedOrAlwaysForFolders,
        User,
        UserEmail,
        SecondaryDomains
    }
}
