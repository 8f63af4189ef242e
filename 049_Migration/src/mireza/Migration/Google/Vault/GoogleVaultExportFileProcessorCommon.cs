/*
 * Supports a Vault export processor: it turns an export's cloud storage file list into a
 * ProcessedExportInfo and passes each file to the processor's ProcessFile callback. It also
 * provides the download, unzip, CSV and cache helpers those callbacks use. Downloaded objects and
 * extracted zip entries are written through ResettableCryptoStream to temp files, each with a
 * freshly generated AES key, IV and random value. Those values are kept on the returned
 * VaultEncryptedExportFile so OpenCryptoStreamThatDeletesOnDispose can reopen the same file later.
 * A download whose hash is missing or differs from the bucket's MD5 throws
 * GoogleExporterException. CSV content is parsed with CsvHelper and delivered in batches of at
 * most 10,000 records, and cache entries are bulk inserted into the local database under the
 * import name.
 */
using mireza.Common;
using mireza.Migration.Core;
using CsvHelper;
using CsvHelper.Configuration;
using Google.Apis.Vault.v1.Data;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.
    Security.Cryptography;
using System.Text;
using Path = System.IO.Path;

namespace mireza.Migration.Google.Vault
{
    using Export = global::Google.Apis.Vault.v1.Data.Export;
    /// <summary>
    /// Helper class for GoogleVaultExportFileProcessor
    /// Handles custom events passed in from the caller.
    /// This allows us to be able to log information or perform tracking of processed objects.
    /// </summary>
    public sealed class GoogleVaultExportFileProcessorCommon : IGoogleVaultExportFileProcessorCommon
    {
        private readonly static NLog.Logger _logger = LogManager
              .GetLogger(LoggerNames.GOOGLE);
        /// <summary>
        /// Supplies StorageContext, whose GetTempFileName receives ApplicationName, and is handed
        /// to every InternalObjectCache built here.
        /// </summary>
        private readonly Configuration _config;
        /// <summary>
        /// ImportName from this configuration is both the UserId of new cache entries and the scope
        /// passed to BulkInsertObjectsInLocalDb.
        /// </summary>
        private readonly UserConfiguration _userConfiguration;
        private readonly IGoogleStorageService _googleStorageService;
        private readonly IGoogleVaultDbAccess _googleVaultDbAccess;

        /// <summary>
        /// Constructor for GoogleVaultCommon class used by GoogleVaultExportFileProcessor
        /// </summary>       
        public GoogleVaultExportFileProcessorCommon(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IGoogleStorageService storageService,
            IGoogleVaultDbAccess vaultDbAccess)
        {
            // All four dependencies are required, and a null one fails construction before any
            // field is assigned.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(vaultDbAccess, nameof(vaultDbAccess));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));

            _config = configuration;
            _userConfiguration = userConfiguration;
            _googleStorageService = storageService;
            _googleVaultDbAccess = vaultDbAccess;
        }

        /// <summary>
        /// Returns processed ExportInfo with the CloudStorageFile references that
        /// match the <paramref name="corpus">corpus</paramref>.
        /// </summary>
        public ProcessedExportInfo BuildExportInfo(
          string corpus,
          Export export,
          IGoogleVaultExportFileProcessor vaultProcessor)
        {
            ThrowIf.Argument.IsEmpty(corpus, nameof(corpus));
            ThrowIf.Argument.IsNull(export, nameof(export));
            ThrowIf.Argument.IsNull(vaultProcessor, nameof(vaultProcessor));

            // Gmail requires PST, MBOX and EML, Drive requires only PST and MBOX, and any other
            // non-empty corpus uses the email list. Every file of a matching export goes to
            // vaultProcessor.ProcessFile, and the result is null when a required extension is
            // absent.
            switch (corpus)
            {
                case VaultCorpusIds.GMAIL:
                    return BuildExportInfo(
                      export,
                      GetAllFileExtensions(),
                      vaultProcessor.ProcessFile);
                case VaultCorpusIds.DRIVE:
                    return BuildExportInfo(
                      export,
                      GetDriveFileExtensions(),
                      vaultProcessor.ProcessFile);
                default:
                    return BuildExportInfo(
                      export,
                      GetEmailExtensions(),
                      vaultProcessor.ProcessFile);
            }
        }

        /// <summary>
        /// Downloads the export file <paramref name="file"/> for a GCP bucket reference
        /// and returns the <see cref="VaultEncryptedExportFile"/>.
        /// </summary>
        public VaultEncryptedExportFile DownloadVaultExportFile(
          Export export,
          CloudStorageFile file,
          bool disposeStreamOnDownloadCompletion = false)
        {
            ThrowIf.Argument.IsNull(export, nameof(export));
            ThrowIf.Argument.IsNull(file, nameof(file));

            // The target stream encrypts into a temp file and is pre-sized to file.Size when the
            // object reports one.
            var vaultExportStorage = CreateEncryptedExportFileForDownload(export, file);

            // ValidateDownloadedFile must run only after this call returns, because it reads the
            // stream's source hash and compares it with the object's MD5.
            _googleStorageService.DownloadFileAndLogProgress(
              file.BucketName,
              file.ObjectName,
              vaultExportStorage.Stream);

            // Throws GoogleExporterException on a missing or mismatched hash, so a file that
            // failed the check is never returned.
            ValidateDownloadedFile(export, file, vaultExportStorage);

            // After disposal, the result still carries the backing path, key, IV and random value,
            // which is all OpenCryptoStreamThatDeletesOnDispose needs to reopen the file.
            if (disposeStreamOnDownloadCompletion)
            {
                vaultExportStorage.Stream.Dispose();
                // Leaves Stream null instead of pointing at a disposed object, so callers must
                // reopen it before reading.
                vaultExportStorage.Stream = null;
            }

            return vaultExportStorage;
        }

        /// <summary>
        /// Extracts the file from a zip archive and saves it on a <see cref="ResettableCryptoStream"/>
        /// and creates a <see cref="VaultEncryptedExportFile"/> item to hold information about the file
        /// </summary>
        public VaultEncryptedExportFile GetEncryptedExtractedZipStream(
          ZipFile zipFile,
          ZipEntry entry,
          BackingFileOperation backingFileOperation)
        {
            VaultEncryptedExportFile exportExtractedFile = null;
            // The using block disposes only the zip entry stream; the encrypted stream placed in
            // the result stays open for the caller.
            using (var entryStream = zipFile.GetInputStream(entry))
            {
                // Give the extracted file a new random filename for security and deduplication.
                // Encrypt local file storage
                var locaExtractFile = _config.StorageContext
                  .GetTempFileName(_config.ApplicationName);

                var encryption = ResettableCryptoStream.GetAes();
                // The random value is stored next to the key and IV because reopening the file
                // passes the same three values back to ResettableCryptoStream.
                var randomValue = SafeRandom.Next(0, 1024 * 4);
                exportExtractedFile = new VaultEncryptedExportFile
                {
                    Name = entry.Name,
                    BackingFilePath = locaExtractFile,
                    StoreKeyBytes = encryption.Key,
                    StoreIVBytes = encryption.IV,
                    StoreRandomValue = randomValue,
                    Stream = new ResettableCryptoStream(
                        locaExtractFile,
                        encryption,
                        randomValue,
                        backingFileOperation)
                };

                _logger.Debug(Messages.ExtractingFile,
                  entry.Name, locaExtractFile);

                // Copies the whole entry, then rewinds so the caller starts reading at the first
                // byte.
                entryStream.CopyTo(exportExtractedFile.Stream);
                exportExtractedFile.Stream.Seek(0, SeekOrigin.Begin);
            }
            return exportExtractedFile;
        }

        /// <summary>
        /// Refactored from <see cref="GoogleCloudStorageFileDownloader"/>
        /// </summary>
        public VaultEncryptedExportFile OpenCryptoStreamThatDeletesOnDispose(
          VaultEncryptedExportFile encryptedExportFile)
        {
            ThrowIf.Argument.IsNull(encryptedExportFile, nameof(encryptedExportFile));

            // A missing backing file is reported as FileNotFoundException, with the path appended
            // to the message.
            if (!SafeFileUtils.Exists(encryptedExportFile.BackingFilePath))
            {
                throw new FileNotFoundException(Messages.FileNotFound
                  + encryptedExportFile.BackingFilePath);
            }

            // Rebuilds the cipher from the saved key and IV; these and the saved random value must
            // be the ones used when the file was written.
            var encryption = ResettableCryptoStream.GetAes(
              encryptedExportFile.StoreKeyBytes,
              encryptedExportFile.StoreIVBytes);

            // Replaces Stream on the passed-in object and returns that same object, this time with
            // DeleteOnDispose rather than the NoDelete used for downloads.
            encryptedExportFile.Stream = new ResettableCryptoStream(
              encryptedExportFile.BackingFilePath,
              encryption,
              encryptedExportFile.StoreRandomValue,
              BackingFileOperation.DeleteOnDispose);
            encryptedExportFile.Stream.Seek(0, SeekOrigin.Begin);
            return encryptedExportFile;
        }

        /// <summary>
        /// Writes the batch to the local database under the import name, then empties the caller's
        /// list so it can be refilled. The count is logged before the list is cleared, so it
        /// reflects the inserted items.
        /// </summary>
        public void BulkInsertCachedObjects(List<InternalObjectCache> objectsToCache)
        {
            ThrowIf.Argument.IsNull(objectsToCache, nameof(objectsToCache));

            _googleVaultDbAccess.BulkInsertObjectsInLocalDb
              <InternalObjectCache>(_userConfiguration.ImportName, objectsToCache);

            _logger.Trace(Messages.Migrate_Save_Processed_Shards_Count, objectsToCache.Count);
            objectsToCache.Clear();
        }

        /// <summary>
        /// Builds an entry in memory only; nothing is stored until it passes through
        /// BulkInsertCachedObjects. An empty key throws, while a null value is accepted.
        /// </summary>
        public InternalObjectCache CreateObjectCache(string key, string value)
        {
            ThrowIf.Argument.IsEmpty(key, nameof(key));

            var result = new InternalObjectCache(_config, null)
            {
                Id = key,
                Value = value,
                UserId = _userConfiguration.ImportName
            };
            return result;
        }


        /// <summary>
        /// Removes every occurrence of the smart label prefix, not only a leading one, and null
        /// input returns null.
        /// </summary>
        public string CleanLabels(string tagValue)
        {
            return tagValue?.Replace(Labels.PrefixSmartLabel, string.Empty);
        }

        /// <summary>
        /// Parses the CSV into records of type T and hands them to action in batches of up to
        /// 10,000. One list is reused between calls, so action must copy any items it keeps. The
        /// stream must be seekable because it is rewound to the start first.
        /// </summary>
        public void CSVFileToObjects<T>(
          Stream stream,
          ProcessedExportInfo exportInfo,
          Action<ProcessedExportInfo, List<T>> action,
          bool hasHeader = true, bool isError = false)
        {
            ThrowIf.Argument.IsNull(stream, nameof(stream));
            ThrowIf.Argument.IsNull(exportInfo, nameof(exportInfo));
            ThrowIf.Argument.IsNull(action, nameof(action));
            try
            {
                _logger.Trace(Messages.Entered_CSVFileToObjects);

                stream.Seek(0, SeekOrigin.Begin);
                // Detects the encoding from a byte order mark, falling back to UTF-8, and leaves
                // the caller's stream open when the reader is disposed.
                using (var reader = new StreamReader
                    (stream, Encoding.UTF8, true, 1024, true))
                {
                    // Uses the invariant culture and a comma delimiter. Setting MissingFieldFound
                    // to null lets rows with fewer fields load instead of throwing.
                    var config = new CsvConfiguration(
                      CultureInfo.InvariantCulture)
                    {
                        Delimiter = ",",
                        MissingFieldFound = null,
                        HasHeaderRecord = hasHeader
                    };
                    // Error files skip header validation and map their columns through
                    // DriveErrorMap instead of the default mapping.
                    if (isError)
                    {
                        config.HeaderValidated = null;
                    }
                    var csv = new CsvReader(reader, config, true);
                    if (isError)
                    {
                        csv.Configuration.RegisterClassMap<DriveErrorMap>();
                    }
                    // GetRecords is lazy, so rows are read while ProcessInChunks iterates, which
                    // is still inside the reader's using block.
                    ProcessInChunks(csv.GetRecords<T>(), exportInfo, action);
                }
#pragma warning disable CC0004 // Catch block cannot be empty
            }
            catch (Exception ex)
            {
                // Any parse or callback failure is logged with its message and rethrown unchanged.
                _logger.Warn(ex, Messages.Unable_To_Read_Vault_CSV_FileFmt, ex.Message);
                throw;
            }
#pragma warning restore CC0004 // Catch block cannot be empty
        }

        /// <summary>
        /// Reads the whole CSV into one list (the batches of the other overload collected).
        /// </summary>
        public List<T> CSVFileToObjects<T>(Stream stream, bool hasHeader = true, bool isError = false)
        {
            var all = new List<T>();
            // AddRange copies each batch before the shared list is cleared. The throwaway
            // ProcessedExportInfo exists only to satisfy the callback signature.
            CSVFileToObjects<T>(stream, new ProcessedExportInfo(), (info, batch) => all.AddRange(batch), hasHeader, isError);
            return all;
        }

        /// <summary>
        /// Exact, case-sensitive match against the three email formats; a null or differently cased
        /// extension returns false.
        /// </summary>
        public bool IsDesiredFileExtension(string extension)
        {
            switch (extension)
            {
                case FileExtension.PST:
                    return true;
                case FileExtension.MBOX:
                    return true;
                case FileExtension.EML:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Process the list of items in batches of 10,000
        /// to avoid exceeding available memory
        /// </summary>
        private void ProcessInChunks<T>(
          IEnumerable<T> results,
          ProcessedExportInfo exportInfo,
          Action<ProcessedExportInfo, List<T>> action)
        {
            ThrowIf.Argument.IsNull(results, nameof(results));
            ThrowIf.Argument.IsNull(exportInfo, nameof(exportInfo));
            ThrowIf.Argument.IsNull(action, nameof(action));

            // Example: 25,000 records produce calls with 10,000, 10,000 and 5,000 items, and zero
            // records produce no call at all.
            var list = new List<T>();
            foreach (var item in results)
            {
                list.Add(item);
                if (list.Count >= 10000)
                {
                    action.Invoke(exportInfo, list);
                    list.Clear();
                }
            }

            if (list.Count > 0)
            {
                action.Invoke(exportInfo, list);
            }
        }

        /// <summary>
        /// The gmail file extensions available
        /// </summary>
        private List<string> GetEmailExtensions()
        {
            // Used for every corpus other than Gmail and Drive.
            return new List<string>
            {
              FileExtension.PST,
              FileExtension.MBOX,
              FileExtension.EML
            };
        }

        /// <summary>
        /// Get all the file extensions from exports
        /// </summary>
        private List<string> GetAllFileExtensions()
        {
            // Returned for the Gmail corpus.
            return new List<string>
            {
              FileExtension.PST,
              FileExtension.MBOX,
              FileExtension.EML
            };
        }

        /// <summary>
        /// Get drive file extensions
        /// </summary>
        private List<string> GetDriveFileExtensions()
        {
            // Drive exports are processed only when both PST and MBOX objects are present.
            return new List<string>
            {
              FileExtension.PST,
              FileExtension.MBOX
            };
        }

        /// <summary>
        /// Builds the export info object passed to the caller
        /// </summary>
        private ProcessedExportInfo BuildExportInfo(
          Export export, List<string> fileExtensions,
          Action<Export, ProcessedExportInfo, CloudStorageFile> action)
        {
            // Stays null when an extension is missing, which is how callers learn the export was
            // skipped.
            ProcessedExportInfo result = null;
            var stringBuilder = new StringBuilder();

            // An export without a CloudStorageSink yields an empty list, which fails the extension
            // check for every corpus.
            var csfList = GetExportFiles(export);
            if (FilesMatchedExtensions(csfList, fileExtensions))
            {
                result = new ProcessedExportInfo
                {
                    Name = GetExportInfo(export)
                };

                try
                {

                    // Files are passed on sorted by the extension of their object name, so files
                    // that share an extension are processed next to each other.
                    foreach (var csf in csfList
                    .OrderBy(x => Path.GetExtension(x.ObjectName)))
                    {
                        // A null action skips processing but still returns the named result.
                        action?.Invoke(export, result, csf);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in any file stops the remaining files, and the rethrow discards
                    // the partly filled result.
                    _logger.Warn(ex, Messages.Process_Vault_File_Failed);
                    throw;
                }
            }
            else
            {
                stringBuilder = new StringBuilder();
                // The warning names the matter and export, plus the query's corpus, scope, UTC
                // time range and terms when a query is present.
                stringBuilder.AppendFormat(Messages.ExportAllFilesMatchedNotFoundFormat,
                  export.MatterId,
                  export.Id);
                if (export.Query != null)
                {
                    stringBuilder.AppendFormat(
                      Messages.Vault_Request_Query_Detail,
                      export.Query.Corpus,
                      export.Query.DataScope,
                      export.Query.StartTimeDateTimeOffset?.UtcDateTime,
                      export.Query.EndTimeDateTimeOffset?.UtcDateTime,
                      export.Query.Terms
                    );
                }

                _logger.Warn(stringBuilder.ToString());
            }

            return result;
        }

        /// <summary>
        /// Creates a <see cref="ResettableCryptoStream"/> for the <see cref="Export"/>
        /// to download.
        /// </summary>
        private VaultEncryptedExportFile CreateEncryptedExportFileForDownload(
          Export export,
          CloudStorageFile file)
        {
            // Backslashes become the platform separator, so a path built with Windows separators
            // still resolves on other systems.
            var backingFilePath = _config.StorageContext.
              GetTempFileName(_config.ApplicationName).
              Replace('\\', Path.DirectorySeparatorChar);

            _logger.Trace(Messages.CreateExportFileStorage,
              export.MatterId, export.Id, file.ObjectName, backingFilePath);

            var encryption = ResettableCryptoStream.GetAes();
            // The key, IV and random value are new for each download and are saved on the result
            // for later reopening.
            var randomValue = SafeRandom.Next(0, 1024 * 4);
            var result = new VaultEncryptedExportFile
            {
                BackingFilePath = backingFilePath,
                StoreKeyBytes = encryption.Key,
                StoreIVBytes = encryption.IV,
                StoreRandomValue = randomValue,
                Stream = new ResettableCryptoStream(backingFilePath, encryption,
                  randomValue,
                  FileHashType.Md5,
                  FileHashType.Sha512, BackingFileOperation.NoDelete),
            };

            // Pre-sizing happens only when the storage object reports a size and the stream can
            // both seek and write.
            if (file.Size != null && result.Stream.CanSeek && result.Stream.CanWrite)
            {
                result.Stream.SetLength(file.Size.Value);
            }
            return result;
        }

        private void ValidateDownloadedFile(
          Export export,
          CloudStorageFile file,
          VaultEncryptedExportFile vaultExportStorage)
        {
            _logger.Trace(Messages.After_DownloadvaultStorageFile, new object[]
            {
              export.MatterId,
              export.Id, file.ObjectName, file.Md5Hash
            });

            // The comparison ignores case, and a null or empty hash on either side counts as a
            // mismatch rather than a pass.
            var downloadHash = vaultExportStorage.Stream.GetSourceHash();
            if (string.IsNullOrEmpty(file.Md5Hash) ||
                string.IsNullOrEmpty(downloadHash) ||
                !file.Md5Hash.Equals(downloadHash, StringComparison.OrdinalIgnoreCase))
            {
                EnsureExportedFilesMD5Match("Export Checksum Mismatch Exception: Matter ("
                + export.MatterId
                + ") Export ("
                + export.Id
                + ") ObjectName ("
                + file.ObjectName
                + ") file md5 ("
                + file.Md5Hash
                + ") != download hash ("
                + downloadHash
                + ")");
            }
        }

        /// <summary>
        /// Validates all the required file extensions exist in the list
        /// </summary>
        private bool FilesMatchedExtensions(
          List<CloudStorageFile> cloudStorageFiles,
          List<string> extensions)
        {
            // True only when each required extension ends at least one object name, ignoring case.
            // Example: for Drive, objects matching both PST and MBOX pass, while PST-only objects
            // fail.
            return extensions.All(ex => cloudStorageFiles.Exists(file =>
                  file.ObjectName.EndsWith(ex, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Returns the basic export file information
        /// </summary>
        private string GetExportInfo(Export export)
        {
            // The second format falls back to empty strings when Query or its parts are null, and
            // joins the account emails with commas.
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendFormat(
              Messages.Vault_Export_Info_Fmt,
              export.Id,
              export.Name,
              export.MatterId,
              export.Status
            );

            stringBuilder.AppendFormat(
              Messages.Vault_Export_Query_Info_Format,
              export?.Query?.Corpus ?? string.Empty,
              export?.Query?.DataScope ?? string.Empty,
              export?.Query?.SearchMethod ?? string.Empty,
              export?.Query?.Terms ?? string.Empty,
              string.Join(",", export?.Query?.AccountInfo?.Emails ?? new List<string>())
            );

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns a list of all the CloudStorageFile references from an export
        /// </summary>
        private List<CloudStorageFile> GetExportFiles(Export export)
        {
            var csfList = new List<CloudStorageFile>();
            // Stats are only logged and do not affect which files are returned.
            if (export.Stats != null)
            {
                _logger.Trace(Messages.LogExportObject,
                  export.Name,
                  export.Stats.ExportedArtifactCount,
                  export.Stats.SizeInBytes,
                  export.Stats.TotalArtifactCount);
            }

            if (export.CloudStorageSink != null)
            {
                // Every sink file is kept regardless of extension. The extension check in
                // BuildExportInfo only decides whether all of them are processed.
                foreach (var csf in export.CloudStorageSink.Files)
                {
                    _logger.Trace(Messages.LogExportFileInfo,
                      csf.BucketName, csf.ObjectName, csf.Md5Hash, csf.Size);

                    csfList.Add(csf);
                }
            }
            return csfList;
        }

        /// <summary>
        /// Exception container to indicate a fatal exception
        /// </summary>
        private void EnsureExportedFilesMD5Match(string message)
        {
            // Logs the message and then throws unconditionally, so a checksum mismatch ends the
            // download path here.
            _logger.Warn(message);
            throw new GoogleExporterException(message);
        }
    }
}
