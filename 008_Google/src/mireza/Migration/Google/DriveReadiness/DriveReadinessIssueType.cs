/*
 * Kinds of readiness problem: user-list mismatches come first, then mapping, membership and
 * same-user problems after the blank line.
 */
namespace mireza.Migration.Google.DriveReadiness
{
    public enum DriveReadinessIssueType
    {
        MissingUserListEntry,
        ExtraUserListEntry,

        NoMatchingUser,
        NoMatchingGroup,
        MissingGroupMember,
        MissingAddressReplacement,
        GroupMembership,
        SameUserMigration
    }
}
