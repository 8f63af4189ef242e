/*
 * Maps a migration platform to the message types whose failed items can be retried. Only Google
 * Apps migration has an entry, Mail and Document; every other platform gets a shared empty set,
 * which the guard reads as platform not supported.
 */
using mireza.Migration.Core;

namespace PoweredBy.Domain.RetryFailedItems;

public class RetryFailedItemsSupportService : IRetryFailedItemsSupportService
{
    private static readonly ISet<MessageType> UnsupportedMessageTypes = new HashSet<MessageType>();

    private static readonly IReadOnlyDictionary<MigrationPlatformExport, ISet<MessageType>> SupportedMessageTypesByPlatform =
        new Dictionary<MigrationPlatformExport, ISet<MessageType>>
        {
            [MigrationPlatformExport.GoogleAppsMigration] = new HashSet<MessageType> { MessageType.Mail, MessageType.Document },
        };

    public ISet<MessageType> GetSupportedMessageTypes(MigrationPlatformExport platform)
    {
        return SupportedMessageTypesByPlatform.GetValueOrDefault(platform, UnsupportedMessageTypes);
    }
}
