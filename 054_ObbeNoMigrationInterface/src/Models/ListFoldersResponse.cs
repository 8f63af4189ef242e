using mireza.Migration.Core;
using ObbeNo.MigrationInterface.NServiceBus;

namespace ObbeNo.MigrationInterface.Models
{
    public class ListFoldersResponse : ResponseContainer<ListFoldersResult>
    {
    }
}
