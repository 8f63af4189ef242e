namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting; a configuration that
    /// names none has NotSet.
    /// </summary>
    public enum ExchangeCredentialMethod
    {
        NotSet,
        AdminImport,
        AdminProvision,
        IMPERSONATE,
        ImpersonateUsingAdministrativeUser,
        ImpersonateUsingLoggedInUser,
        Impersonation,
        ImpersonationEwsApplicationRights,
        UserImport
    }
}
