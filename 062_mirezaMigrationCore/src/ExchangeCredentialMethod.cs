namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum ExchangeCredentialMethod
    {
        AdminImport,
        AdminProvision,
        IMPERSONATE,
        ImpersonateUsingAdministrativeUser,
        ImpersonateUsingLoggedInUser,
        Impersonation,
        ImpersonationEwsApplicationRights,
        NotSet,
        UserImport
    }
}
