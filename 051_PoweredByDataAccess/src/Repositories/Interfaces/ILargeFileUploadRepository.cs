/*
 * Tracks large file uploads by Guid: insert, state updates, lookups by id or lookup key, deletion,
 * and listing of expired entries.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface ILargeFileUploadRepository
{
    void Insert(LargeFileUploadEntry entry);

    void Delete(Guid id);

    /// <summary>
    /// state is required; the signed URL, object name and expiration date are optional.
    /// </summary>
    void Update(Guid id, LargeFileUploadState state, string signedUrl = null, string objectName = null, DateTime? expirationDate = null);

    LargeFileUploadEntry GetById(Guid id);

    LargeFileUploadEntry GetByLookUpKey(string lookUpKey);

    IList<LargeFileUploadEntry> GetExpired();
}
