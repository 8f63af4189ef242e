/*
 * Downloads the files of a Vault export from cloud storage, checks each one against the MD5 that
 * storage reports, and folds the results into a ProcessedExportInfo. GetStorageFileList gathers
 * the file list, and IsValidExportFileListToProcess requires a zip, an xml and a csv among them.
 * ProcessMailExports then downloads each processable file to a temp stream. The zip stream is
 * handed to the result still open, and the xml metadata is parsed and its labels bulk-cached
 * through IGoogleVaultDbAccess. Count and error CSVs are parsed into record lists, and any failure
 * disposes the current stream, is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using CsvHelper;
using Google.Apis.Vault.v1.Data;
using NLog;

namespace mireza.Migration.Google.Vault
{
    public class GoogleVaultExportFileProcessor : IGoogleVaultExportFileProcessor
    {
        private static Logger logger = LogManager.GetLogger("GoogleVaultExportFileProcessor");
        /// <summary>
        /// Supplies the temp file location, the application name and the configuration for cache
        /// entries.
        /// </summary>
        private readonly Configuration configuration;
        /// <summary>
        /// ImportName is the user id under which label cache rows are written.
        /// </summary>
        private readonly UserConfiguration userConfiguration;
        private readonly IGoogleStorageService storageService;
        private readonly IGoogleVaultDbAccess vaultDbAccess;

        /// <summary> Public Constructor. </summary>
        /// <param name="configuration"> Project configuration. </param>
        /// <param name="userConfiguration"> UI configuration. </param>
        /// <param name="storageService"> Google Storage Service. </param>
        /// <param name="vaultDbAccess"> Google Vault Db Access. </param>
        public GoogleVaultExportFileProcessor(Configuration configuration, UserConfiguration userConfiguration,
                                              IGoogleStorageService storageService,
                                              IGoogleVaultDbAccess vaultDbAccess)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(vaultDbAccess, nameof(vaultDbAccess));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));

            this.configuration = configuration;
            this.userConfiguration = userConfiguration;
            this.storageService = storageService;
            this.vaultDbAccess = vaultDbAccess;
        }

        /// <summary>
        /// Download the export files from storage and build export info object
        /// </summary>
        /// <param name="corpus">corpus name</param>
        /// <param name="export">export object</param>
        /// <returns> Google Vault Export info </returns>
        public ProcessedExportInfo DownloadFilesAndBuildExportInfo(string corpus, Export export)
        {
            ThrowIf.Argument.IsEmpty(corpus, nameof(corpus));
            ThrowIf.Argument.IsNull(export, nameof(export));

            ProcessedExportInfo info = null;
            // Both branches call ProcessMailExports, so any corpus value gets the same handling.
            if (corpus == GoogleVaultConstants.MAIL_CORPUS)
            {
                info = ProcessMailExports(export);
            }
            else
            {
                info = ProcessMailExports(export);
            }

            return info;
        }

        /// <summary>
        /// Process Mail export
        /// </summary>
        /// <param name="e">export object</param>
        /// <returns>processed export</returns>
        private ProcessedExportInfo ProcessMailExports(Export e)
        {
            ProcessedExportInfo info = null;
            // If the export has no storage sink, this list is empty, the validity check fails, and
            // the method returns null after logging a warning.
            List<CloudStorageFile> cloudStorageFiles = GetStorageFileList(e);
            if (IsValidExportFileListToProcess(cloudStorageFiles))
            {
                info = new ProcessedExportInfo();

                try
                {
                    const string METHOD_NAME = nameof(ProcessMailExports);
                    foreach (CloudStorageFile cloudFile in cloudStorageFiles)
                    {
                        // Only the last path segment is kept, so "a/b/error.csv" becomes
                        // "error.csv". The extension is lowercased so that ".ZIP" matches the
                        // constants.
                        string objectName = cloudFile.ObjectName.Split('/').Last();
                        string ext = Pri.LongPath.Path.GetExtension(objectName).ToLower();

                        if (!IsProcessableFileExtension(ext))
                        {
                            logger.Trace(
                                $"{e.MatterId}.{e.Id}.{METHOD_NAME}.File.skipped:{cloudFile.ObjectName}");

                            continue;
                        }

                        // Each file gets its own temp file, so a zip kept open never shares a path
                        // with a later download.
                        string tempFilePath = configuration.StorageContext.GetTempFileName(
                            configuration.ApplicationName);

                        logger.Trace(
                            $"{e.MatterId}.{e.Id}.{METHOD_NAME}.File.DownloadStart:{cloudFile.ObjectName}:{tempFilePath}");

                        // The stream is built to compute an MD5 while the download writes to it,
                        // which ValidateFile then compares with the storage hash.
                        var tempFile = new HashedResettableCryptoStream(
                                       tempFilePath, FileHashType.None, FileHashType.Md5);
                        try
                        {
                            storageService.DownloadFileAndLogProgress(
                                cloudFile.BucketName, cloudFile.ObjectName, tempFile.Stream);

                            // Validation runs before any parsing, so a mismatched file throws and
                            // nothing from it reaches info.
                            ValidateFile(e, cloudFile, tempFile);

                            switch (ext)
                            {
                                case GoogleVaultConstants.FILE_EXTENSION_ZIP:
                                    // just copy the reference
                                    info.ArchiveStream = tempFile.Stream;
                                    break;
                                case GoogleVaultConstants.FILE_EXTENSION_XML:
                                    info.HasItemMetaData = ProcessMetaDataFile(tempFile.Stream);
                                    break;
                                case GoogleVaultConstants.FILE_EXTENSION_CSV:
                                    // Only CSV names ending in count.csv or error.csv are parsed.
                                    // Any other CSV is downloaded and validated but ignores its
                                    // content.
                                    if (objectName.EndsWith(
                                        GoogleVaultConstants.FILE_COUNT_CSV,
                                        StringComparison.OrdinalIgnoreCase))
                                    {
                                        var icsvCounts = ProcessCSVFile<ExportCSVResult>(
                                            tempFile.Stream, false);
                                        info.CSVResults.AddRange(icsvCounts);
                                    }
                                    else if (objectName.EndsWith(
                                        GoogleVaultConstants.FILE_ERROR_CSV,
                                        StringComparison.OrdinalIgnoreCase))
                                    {
                                        var exportCSVErrors = ProcessCSVFile<ExportCSVError>(
                                            tempFile.Stream, true);
                                        info.CSVErrors.AddRange(exportCSVErrors);
                                    }

                                    break;
                            }
                        }
                        catch
                        {
                            // On failure even a zip stream is disposed, because the exception
                            // means info will never be returned to a caller.
                            tempFile.Stream.Dispose();
                            throw;
                        }
                        finally
                        {
                            // Non-zip streams are disposed once parsed, since their content now
                            // lives in info or in the local cache.
                            if (ext != GoogleVaultConstants.FILE_EXTENSION_ZIP)
                            {
                                tempFile.Stream.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from any file, including an MD5 mismatch raised through FatalError,
                    // are logged here once more and passed on to the caller.
                    logger.Warn(ex, "InvalidExport");
                    throw;
                }
            }
            else
            {
                var logBuilder = new StringBuilder();
                logBuilder.AppendFormat(
                    "{0}.{1}.Export has invalid number of files to process", e.MatterId, e.Id);

                // Query details are added only when present, to help trace which export had the
                // incomplete file set.
                if (e.Query != null)
                {
                    logBuilder.AppendFormat(
                        ".Export.Query:Corpus={0}.Scope={1}.StartDate={2}.EndDate={3}.Terms={4}.",
                        e.Query.Corpus,
                        e.Query.DataScope,
                        e.Query.StartTime,
                        e.Query.EndTime ?? string.Empty,
                        e.Query.Terms);
                }

                logger.Warn(logBuilder.ToString());
            }

            return info;
        }

        /// <summary>
        /// Is eligible processable file extension
        /// </summary>
        /// <param name="ext">extension</param>
        /// <returns>true if file is processable</returns>
        private bool IsProcessableFileExtension(string ext)
        {
            // Receives an already lowercased extension. Only zip, xml and csv are processed; md5
            // and any other extension are skipped with a trace.
            switch (ext)
            {
                case (GoogleVaultConstants.FILE_EXTENSION_ZIP):
                case (GoogleVaultConstants.FILE_EXTENSION_XML):
                case (GoogleVaultConstants.FILE_EXTENSION_CSV):
                    return true;
                case (GoogleVaultConstants.FILE_EXTENSION_MD5):
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Is eligible valid export file list to process
        /// </summary>
        /// <param name="cloudStorageFiles">cloud file list</param>
        /// <returns>has valid export files</returns>
        private bool IsValidExportFileListToProcess(List<CloudStorageFile> cloudStorageFiles)
        {
            // Checks only file names, in any case. For example, [x.zip, x.xml, x.md5] fails
            // because no csv is present, while [x.zip, x.xml, count.csv] passes.
            var zipExists = cloudStorageFiles.Exists(
                csf => csf.ObjectName.EndsWith(
                    GoogleVaultConstants.FILE_EXTENSION_ZIP, StringComparison.OrdinalIgnoreCase));

            if (zipExists)
            {
                var xmlExists = cloudStorageFiles.Exists(
                    csf => csf.ObjectName.EndsWith(
                        GoogleVaultConstants.FILE_EXTENSION_XML, StringComparison.OrdinalIgnoreCase));
                if (xmlExists)
                {
                    return cloudStorageFiles.Exists(
                        csf => csf.ObjectName.EndsWith(
                            GoogleVaultConstants.FILE_EXTENSION_CSV, StringComparison.OrdinalIgnoreCase));
                }
            }

            return false;
        }

        /// <summary>
        /// Validates file
        /// </summary>
        /// <param name="e">Google export</param>
        /// <param name="cloudFile">File in Google storage</param>
        /// <param name="stream">File in local stream</param>
        private void ValidateFile(
            Export e, CloudStorageFile cloudFile, IHashedStream stream)
        {
            logger.Trace(
                $"{e.MatterId}.{e.Id}.File.Downloaded:{cloudFile.ObjectName}:{cloudFile.Md5Hash}");

            // A null or empty hash on either side counts as a mismatch. Otherwise the two hashes
            // are compared ignoring case.
            string fileHash = stream.SourceHash;

            if (string.IsNullOrEmpty(cloudFile.Md5Hash) || string.IsNullOrEmpty(fileHash)
                || !cloudFile.Md5Hash.Equals(fileHash, StringComparison.OrdinalIgnoreCase))
            {
                // FatalError always throws, so the caller stops processing the export at the first
                // bad file.
                FatalError(
                    $"{e.MatterId}.{e.Id}.File[{cloudFile.ObjectName}].MD5[{cloudFile.Md5Hash}]!= DownloadedFile.MD5[{fileHash}]");
            }
        }

        /// <summary>
        /// Process Gmail exported CSV files
        /// </summary>
        /// <typeparam name="T">Object type</typeparam>
        /// <param name="stream">input stream to process</param>
        /// <param name="isError">is Error File to process</param>
        /// <returns>processed elements</returns>
        private List<T> ProcessCSVFile<T>(Stream stream, bool isError)
        {
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            var records = new List<T>();

            try
            {
                logger.Trace("Gmail.CSVFile.Processing");
                // The download leaves the position at the end, so without this seek the reader
                // would see no data.
                stream.Seek(0, SeekOrigin.Begin); // move to front
                // leaveOpen is true so that disposing the reader leaves the temp stream open; the
                // caller's finally block disposes it.
                using (var textReader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                {
                    // MissingFieldFound set to null means rows with fewer fields than the type are
                    // read instead of throwing.
                    var configuration = new CsvHelper.Configuration.Configuration
                    {
                        Delimiter = ",",
                        MissingFieldFound = null,
                        HasHeaderRecord = isError
                    };

                    if (isError)
                    {
                        configuration.RegisterClassMap<ExportCSVErrorMap>();
                    }

                    using (var csvReader = new CsvReader(textReader, configuration))
                    {
                        // ToList reads every row while the reader is still open, so the returned
                        // list does not depend on the stream.
                        records = csvReader.GetRecords<T>().ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"Gmail.CSVFile.Processing.Failed:{ex}");
                throw;
            }

            return records;
        }

        /// <summary>
        /// Process meta-data xml file
        /// </summary>
        /// <param name="stream">input stream to process</param>
        /// <returns>has item meta-data</returns>
        private bool ProcessMetaDataFile(Stream stream)
        {
            ThrowIf.Argument.IsNull(stream, nameof(stream));

            bool hasMetaData = false;
            try
            {
                logger.Trace("Gmail.MetaData.Processing");
                // As with the CSVs, the stream is rewound after the download before the XML is
                // read.
                stream.Seek(0, SeekOrigin.Begin); // move to front
                // CloseInput is false so that disposing the XmlReader leaves the temp stream for
                // the caller to dispose.
                var options = new XmlReaderSettings { IgnoreWhitespace = true, CloseInput = false };
                using (var xmlReader = XmlReader.Create(stream, options))
                {
                    IEnumerable<Document> documents = xmlReader.ReadXml<Document>(
                        GoogleVaultConstants.DOCUMENT);

                    // Caching runs inside the using block, so the documents are consumed while the
                    // reader is still open.
                    CacheMetaData(documents);

                    // This is reached only if caching completed, so the method returns true or
                    // throws and never returns false.
                    hasMetaData = true;
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"Gmail.MetaData.Processing.Failed:{ex}");
                throw;
            }

            return hasMetaData;
        }

        /// <summary>
        /// Cache meta-data
        /// </summary>
        /// <param name="documents">document list</param>
        private void CacheMetaData(IEnumerable<Document> documents)
        {
            const int BATCH_SIZE = GoogleVaultConstants.BULK_CACHE_INSERT_BATCH_SIZE;

            var bulkObjectsToInsert = new List<InternalObjectCache>();
            // A document yields a cache entry only if it has a first File with an ExternalFile
            // name and a Labels tag (matched ignoring case) whose value is still non-empty after
            // cleanup.
            foreach (Document document in documents)
            {
                string fileName = null;
                string labels = null;

                if (document.Files != null)
                {
                    var file = document.Files?.OfType<File>().FirstOrDefault();
                    if (file != null)
                    {
                        if (file.ExternalFile != null)
                        {
                            fileName = file.ExternalFile.FileName;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(fileName))
                {
                    if (document.Tags != null)
                    {
                        Tag metaDataTags = document.Tags.FirstOrDefault(
                            t => t.TagName.Equals(GoogleVaultConstants.TAG_LABELS, StringComparison.OrdinalIgnoreCase));

                        if (metaDataTags != null)
                        {
                            if (!string.IsNullOrEmpty(metaDataTags.TagValue))
                            {
                                // For example, "^Inbox" becomes "Inbox", while "^^" becomes empty
                                // and produces no entry.
                                labels = CleanUpTags(metaDataTags.TagValue);
                            }

                            if (!string.IsNullOrEmpty(labels))
                            {
                                // Keyed by the external file name, so labels can later be looked
                                // up per archived file under the import's user id.
                                var cacheEntry = new InternalObjectCache(
                                         configuration, null)
                                     {
                                         Id = fileName,
                                         Value = labels,
                                         UserId = userConfiguration.ImportName
                                     };

                                bulkObjectsToInsert.Add(cacheEntry);
                            }
                        }

                        // Equality works because one entry is added at most before each check.
                        // With 25,000 entries, two batches of 10,000 are written here and the last
                        // 5,000 after the loop.
                        if (bulkObjectsToInsert.Count == BATCH_SIZE)
                        {
                            this.vaultDbAccess.BulkInsertObjectsInLocalDb(
                                this.userConfiguration.ImportName, bulkObjectsToInsert);

                            logger.Trace($"BulkInsert.{bulkObjectsToInsert.Count}.Done");

                            // The list is reused for the next batch, which works because
                            // BulkInsertObjectsInLocalDb has already copied the entries into
                            // dictionaries and inserted them.
                            bulkObjectsToInsert.Clear();
                        }
                    }
                }
            }

            // The count check keeps an empty list from reaching BulkInsertObjectsInLocalDb, which
            // guards against empty input.
            if (bulkObjectsToInsert.Count > 0)
            {
                this.vaultDbAccess.BulkInsertObjectsInLocalDb(
                    this.userConfiguration.ImportName, bulkObjectsToInsert);

                logger.Trace($"BulkInsert.{bulkObjectsToInsert.Count}.Done");

                bulkObjectsToInsert.Clear();
            }
        }

        /// <summary>
        /// Cleanup tags
        /// </summary>
        /// <param name="labels">labels string</param>
        /// <returns>cleaned label string</returns>
        private string CleanUpTags(string labels)
        {
            return labels.Replace(GoogleVaultConstants.HAT, string.Empty);
        }

        /// <summary>
        /// Create the list of google cloud files associated with export
        /// </summary>
        /// <param name="export">google export</param>
        /// <returns>List of Google Cloud files</returns>
        private List<CloudStorageFile> GetStorageFileList(Export export)
        {
            const string METHOD_NAME = nameof(GetStorageFileList);
            var cloudStorageFiles = new List<CloudStorageFile>();

            if (export.Stats != null)
            {
                // Stats are only logged. The tripled braces print each value inside literal
                // braces, for example {42}.
                logger.Trace(
                    METHOD_NAME + ".{{{0}}}.Export.Stats.FileCount.ExportedArtifactCount:{{{1}}}.SizeInBytes.{{{2}}},TotalArtifactCount.{{{3}}}",
                    export.Name,
                    export.Stats.ExportedArtifactCount,
                    export.Stats.SizeInBytes,
                    export.Stats.TotalArtifactCount);
            }

            if (export.CloudStorageSink != null)
            {
                // Files are copied in the order the sink lists them, and ProcessMailExports
                // downloads them in that order.
                foreach (CloudStorageFile csFile in export.CloudStorageSink.Files)
                {
                    logger.Trace(
                        METHOD_NAME + ".CSFile.BucketName:{{{0}}}.ObjectName:{{{1}}}.Md5Hash:{{{2}}}.Size:{{{3}}}",
                        csFile.BucketName,
                        csFile.ObjectName,
                        csFile.Md5Hash,
                        csFile.Size);

                    cloudStorageFiles.Add(csFile);
                }
            }

            return cloudStorageFiles;
        }

        /// <summary>
        /// Fatal Error
        /// </summary>
        /// <param name="message">message</param>
        private void FatalError(string message)
        {
            logger.Warn(message);
            // Logs the message before throwing it as a plain Exception, which the per-file catch
            // in ProcessMailExports disposes and rethrows.
            throw new Exception(message);
        }
    }
}
