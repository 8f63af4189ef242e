/*
 * Wraps a ListFoldersResult in the shared ResponseContainer type for replies.
 */
using mireza.Migration.Core;
using PoweredBy.MigrationInterface.NServiceBus;

namespace PoweredBy.MigrationInterface.Models
{
    public class ListFoldersResponse : ResponseContainer<ListFoldersResult>
    {
    }
}
