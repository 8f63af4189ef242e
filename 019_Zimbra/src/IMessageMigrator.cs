/*
 * Declares one message's migration steps: set up with a service and id, check for skipping and
 * eligibility, migrate, and report name, size and id.
 */
using mireza.Migration.Core;
using mireza.Migration.Zimbra;

internal interface IMessageMigrator
{
    void Initialize(ZimbraService service, string id);

    bool ShouldSkip(string id);

    bool CanMigrate(UserStatistics statistics);

    bool Migrate(UserStatistics statistics, bool flag);

    string GetDisplayName();

    long OriginalSize { get; }

    string MessageId { get; }
}
