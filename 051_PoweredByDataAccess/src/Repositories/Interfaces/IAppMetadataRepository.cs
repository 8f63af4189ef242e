/*
 * Stores and fetches app metadata entries by their AppMetadataType: insert an entry, or get or
 * delete one by type.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models.AppMetadata;

namespace PoweredBy.DataAccess.Repositories.Interfaces
{
    public interface IAppMetadataRepository
    {
        void Insert(AppMetadataEntry entry);

        void DeleteByType(AppMetadataType appMetadataType);

        AppMetadataEntry GetByType(AppMetadataType appMetadataType);
    }
}
