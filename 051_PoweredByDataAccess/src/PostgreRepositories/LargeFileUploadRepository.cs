using System;
using System.Collections.Generic;
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

/// <summary>
/// Provides methods for accessing and managing large file upload records in the database.
/// </summary>
/// <remarks>This repository encapsulates CRUD operations and queries related to large file uploads. It
/// interacts with database functions to insert, update, retrieve, and delete upload records. Methods that take
/// arguments throw exceptions if invalid arguments are supplied.</remarks>
public class LargeFileUploadRepository : BaseQueryRepositoryPostgre, ILargeFileUploadRepository
{
    #region Constants
    private const string DELETE_FUNCTION = "DeleteLargeFileUpload";
    private const string GET_LARGE_FILE_UPLOAD_BY_LOOK_UP_KEY_FUNCTION = "GetLargeFileUploadByLookUpKey";
    private const string GET_LARGE_FILE_UPLOAD_FUNCTION = "GetLargeFileUpload";
    private const string UPDATE_LARGE_FILE_UPLOAD_FUNCTION = "UpdateLargeFileUpload";
    private const string GET_EXPIRED_LARGE_FILE_UPLOADS_FUNCTION = "GetExpiredLargeFileUploads";
    private const string INSERT_LARGE_FILE_UPLOAD_FUNCTION = "InsertLargeFileUpload";
    #endregion

    public LargeFileUploadRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter)
    {
    }

    /// <summary>
    /// Deletes an upload record identified by the specified identifier from the data source.
    /// </summary>
    /// <param name="id">The unique identifier of the upload record to delete. Cannot be an empty GUID.</param>
    public void Delete(Guid id)
    {
        // An empty Guid throws before any database call.
        ThrowIf.Argument.IsEmpty(id, nameof(id));
        ExecuteFunction(DELETE_FUNCTION, new { LargeFileUploadId = id });
    }

    /// <summary>
    /// Retrieves the upload record with the specified unique identifier.
    /// </summary>
    /// <param name="id">The unique identifier of the upload record to retrieve. Cannot be an empty <see cref="Guid"/>.</param>
    /// <returns>A <see cref="LargeFileUploadEntry"/> object representing the upload record with the specified identifier,
    /// or null if no matching record is found.</returns>
    public LargeFileUploadEntry GetById(Guid id)
    {
        ThrowIf.Argument.IsEmpty(id, nameof(id));
        return ExecuteSingleFunctionInternal<LargeFileUploadEntry>(GET_LARGE_FILE_UPLOAD_FUNCTION, new { LargeFileUploadId = id });
    }

    /// <summary>
    /// Retrieves the upload entry associated with the specified lookup key.
    /// </summary>
    /// <param name="lookUpKey">The lookup key used to identify the upload entry. Cannot be null or empty.</param>
    /// <returns>A LargeFileUploadEntry object containing information about the upload associated with the specified
    /// lookup key, or null if no matching entry is found.</returns>
    public LargeFileUploadEntry GetByLookUpKey(string lookUpKey)
    {
        // A null or empty key throws before any database call.
        ThrowIf.Argument.IsEmpty(lookUpKey, nameof(lookUpKey));
        return ExecuteSingleFunctionInternal<LargeFileUploadEntry>(GET_LARGE_FILE_UPLOAD_BY_LOOK_UP_KEY_FUNCTION, new { LookUpKey = lookUpKey });
    }

    /// <summary>
    /// Retrieves a list of large file uploads that have expired.
    /// </summary>
    /// <returns>A list of LargeFileUploadEntry objects representing the expired large file uploads.</returns>
    public IList<LargeFileUploadEntry> GetExpired()
    {
        // Takes no parameters; the function decides what counts as expired.
        return ExecuteListFunctionInternal<LargeFileUploadEntry>(GET_EXPIRED_LARGE_FILE_UPLOADS_FUNCTION, null, null);
    }

    /// <summary>
    /// Inserts a new large file upload entry into the data source.
    /// </summary>
    /// <remarks>This method persists the provided large file upload entry by invoking a database function.
    /// The entry must not be null.</remarks>
    /// <param name="entry">The large file upload entry to insert. Cannot be null.</param>
    public void Insert(LargeFileUploadEntry entry)
    {
        // Only a null entry is rejected; its fields are not checked here.
        ThrowIf.Argument.IsNull(entry, nameof(entry));
        ExecuteFunction(INSERT_LARGE_FILE_UPLOAD_FUNCTION, new
        {
            LargeFileUploadId = entry.Id,
            LOOk_UP_KEY = entry.LookUpKey,
            FILE_NAME = entry.FileName,
            STATE = (short)entry.State,
            START_DATE = entry.StartDate
        });
    }

    /// <summary>
    /// Updates the state and optionally the signed URL, object name and expiration date of a large file upload entry.
    /// </summary>
    /// <remarks>This method updates the specified upload entry in the database. A null signed URL or object name
    /// is passed on as an empty string.</remarks>
    /// <param name="id">The unique identifier of the large file upload entry to update. Cannot be an empty GUID.</param>
    /// <param name="state">The new state to assign to the upload entry.</param>
    /// <param name="signedUrl">The signed URL to associate with the upload entry.</param>
    /// <param name="objectName">The name of the object to be associated with the upload.</param>
    /// <param name="expirationDate">The expiration date for the signed URL.</param>
    public void Update(Guid id,
        LargeFileUploadState state,
        string signedUrl = null,
        string objectName = null,
        DateTime? expirationDate = null)
    {
        // Null url and object name become empty strings, while a null expiration date stays null.
        ThrowIf.Argument.IsEmpty(id, nameof(id));
        ExecuteFunction(UPDATE_LARGE_FILE_UPLOAD_FUNCTION,
            new
            {
                LargeFileUploadId = id,
                State = (short)state,
                SignedUrl = signedUrl ?? string.Empty,
                ObjectName = objectName ?? string.Empty,
                ExpirationDate = expirationDate
            });
    }
}
