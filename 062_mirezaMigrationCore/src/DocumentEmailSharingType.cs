namespace mireza.Migration.Core
{
    /// <summary>
    /// Values that the configuration and its callers use for this setting.
    /// </summary>
    public enum DocumentEmailSharingType
    {
        None,
        ACLResolvableEmail,
        Account,
        Attachment,
        DEFAULT,
        DoNotPreserve,
        DontIncludeEmail,
        Link,
        NONE,
        NoChanges,
        NoDocumentPermissions,
        NotApplicable,
        NotSet,
        Off,
        Owner,
        ReuseSourcePermissions,
        SameAsFileSystem,
        Share,
        do_not_persist
    }
}
