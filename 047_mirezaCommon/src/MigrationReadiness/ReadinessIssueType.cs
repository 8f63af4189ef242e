/*
 * Kinds of readiness issue, numbered in steps of ten from 0 to 70, leaving unused values between
 * members.
 */
namespace mireza.Common.MigrationReadiness
{
    public enum ReadinessIssueType
    {
        ACL = 0,
        ACLNotUsed = 10,
        ACLNotFound = 20,
        GroupNotFound = 30,
        GroupMemberNotFound = 40,
        DomainReplacements = 50,
        GroupMembership = 60,
        SelfMigration = 70
    }
}
