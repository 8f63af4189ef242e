/*
 * Collects shared helpers for Vault exports: building export info for a corpus, downloading a
 * Cloud Storage export file, extracting zip entries, and opening crypto streams that delete on
 * dispose. It also parses CSV streams into typed objects, filters file extensions, cleans label
 * strings and bulk-inserts cached key-value objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using mireza.Common;
using mireza.Migration.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultExportFileProcessorCommon
  {
    ProcessedExportInfo BuildExportInfo(string corpus, global::Google.Apis.Vault.v1.Data.Export export, IGoogleVaultExportFileProcessor vaultProcessor);

    void BulkInsertCachedObjects(List<InternalObjectCache> objectsToCache);

    string CleanLabels(string tagValue);

    InternalObjectCache CreateObjectCache(string key, string value);

    /// <summary>
    /// One CSV overload returns the parsed list, and the other hands the list, with the export
    /// info, to a callback; in both, hasHeader defaults to true and isError to false.
    /// </summary>
    void CSVFileToObjects<T>(Stream stream, ProcessedExportInfo exportInfo, Action<ProcessedExportInfo, List<T>> action, bool hasHeader = true, bool isError = false);
    List<T> CSVFileToObjects<T>(Stream stream, bool hasHeader = true, bool isError = false);

    VaultEncryptedExportFile DownloadVaultExportFile(global::Google.Apis.Vault.v1.Data.Export export, global::Google.Apis.Vault.v1.Data.CloudStorageFile file, bool disposeStreamOnDownloadCompletion = false);

    VaultEncryptedExportFile OpenCryptoStreamThatDeletesOnDispose(VaultEncryptedExportFile encryptedExportFile);

    bool IsDesiredFileExtension(string extension);

    VaultEncryptedExportFile GetEncryptedExtractedZipStream(ZipFile zipFile, ZipEntry entry, BackingFileOperation backingFileOperation);
  }
}
