/*
 * Contract for a cloud object store keyed by object name. It covers upload, download, lookup,
 * listing by prefix and delete, plus bucket-name, file-size and connection checks.
 * BuildMetadataListPrefixes produces the prefix strings that ListObjects and HasItems accept.
 * CreateInternalObjectFromJsonMetaDataStream turns a JSON metadata stream into a typed item for a
 * user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mireza.Common;

namespace mireza.Migration.Core.Storage
{
    /// <summary>
    /// Interface for cloud storage operations. Abstracts away the specific cloud storage.
    /// </summary>
    public interface ICloudStorageService
    {
        string CloudStorageDomain { get; }
        string MetaDataPrefix { get; }
        bool EncryptObjects();
        string GetCloudStorageContentUrl(string objectName);
        /// <summary>
        /// The Stream overload defaults requireEncryption to false and takes an optional hash. The
        /// byte-array overload below defaults it to true, so leaving the flag out gives a different
        /// setting for each overload.
        /// </summary>
        void UploadObject(CloudStorageContentReference reference,Stream content, bool requireEncryption = false, string hash = null);
        void UploadObject(CloudStorageContentReference reference, byte[] content, bool requireEncryption = true);
        /// <summary>
        /// Defaults to StreamType.Memory, and tempFile defaults to null.
        /// </summary>
        IHashedStream DownloadObject(string objectName, StreamType streamType = StreamType.Memory, string tempFile = null);
        byte[] DownloadObjectBytes(string objectName);
        InternalCloudStorageObject GetCloudStorageObject(string objectName);
        IEnumerable<InternalCloudStorageObject> ListObjects(string prefix, bool itemsWithMetadataOnly = true);
        /// <summary>
        /// Both overloads default itemsWithMetadataOnly to true. This one hands results to action
        /// as lists instead of returning an enumerable.
        /// </summary>
        void ListObjects(string prefix, Action<List<InternalCloudStorageObject>> action, bool itemsWithMetadataOnly = true);

        /// <summary>
        /// Takes specific object ids with an action for each object, plus a failure action that
        /// receives the exception and a string.
        /// </summary>
        void PartialMigration(List<string> objectIds, Action<InternalCloudStorageObject> action,
            Action<Exception, string> exportItemFailureAction);

        void DeleteObject(string objectName);
        bool HasItems(string prefix);
        void ValidateBucketName(string bucketName);
        bool IsValidFileSize(long fileSize);
        bool CheckStorageConnection();
        void Init();
        T CreateInternalObjectFromJsonMetaDataStream<T>(Stream stream, string userId);
        void SetDocumentLocationProperties(InternalDocument document);

        /// <summary>
        /// The object types default to None and the dates to null, so by default no type or date
        /// filter values are passed.
        /// </summary>
        List<string> BuildMetadataListPrefixes(string userId, string domainName, StorageObjectType objectType = StorageObjectType.None,
            DateTime? fromDate = null, DateTime? toDate = null, StorageFileObjectType fileObjectType = StorageFileObjectType.None);
    }
}
