namespace mireza.Common.MigrationReadiness
{
    /// <summary>
    /// Spaced by 10. Keep existing values, since stored issues depend on them.
    /// </summary>
    public enum ReadinessIssueType
    {
        MissingUserListEntry = 0,
        ExtraUserListEntry = 10,
        NoMatchingUser = 20,
        NoMatchingGroup = 30,
        MissingGroupMember = 40,
        MissingAddressReplacement = 50,
        GroupMembership = 60,
        SameUserMigration = 70
    }
}
