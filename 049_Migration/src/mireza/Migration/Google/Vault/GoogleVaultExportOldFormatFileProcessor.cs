/*
 * Handles Google Vault exports in the older layout, where each downloaded archive holds nested zip
 * files whose entries are the individual mail or chat items. ProcessFile queues .zip files in
 * ArchiveFiles, appends results.csv rows to OldCSVResults and errors.csv rows to OldErrors, and
 * parses any admitted XML file to set HasItemMetaData. ExtractMailContentZipStream later pulls the
 * nested .zip entries out of a queued archive. ProcessMailContentZipStream then opens each one as
 * a ZipFile and streams every entry to the mail archive exporter. Downloading, extraction and CSV
 * parsing are delegated to the shared helper.
 */
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.EmailArchive;
using Google.Apis.Vault.v1.Data;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace mireza.Migration.Google.Vault
{
    using Export = global::Google.Apis.Vault.v1.Data.Export;
    public partial class GoogleVaultExportOldFormatFileProcessor : IGoogleVaultExportFileProcessor
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared helper for downloads, entry extraction, CSV parsing and label cleaning. It is
        /// injected and must not be null.
        /// </summary>
        private readonly IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon;
       
        public GoogleVaultExportOldFormatFileProcessor(IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon)
        {
            this.exportFileProcessorCommon = exportFileProcessorCommon ?? throw new ArgumentNullException(nameof(exportFileProcessorCommon));
        }

        /// <summary>
        /// Returning false marks this processor as the one serving the older export mechanism.
        /// </summary>
        public bool UseNewExportMechanism => false;

        /// <summary>
        /// Retrieves a zip entry stream from a Zip File and processes it into a mail stream
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="entry"></param>
        /// <param name="backingFileOperation"></param>
        /// <returns></returns>
        public VaultEncryptedExportFile ExtractMailContentZipStream(
          ZipFile zipFile, ZipEntry entry, BackingFileOperation backingFileOperation)
        {
            ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));
            ThrowIf.Argument.IsNull(entry, nameof(entry));
            VaultEncryptedExportFile result = null;

            // Only nested .zip entries are extracted, compared case-insensitively. Anything else
            // is logged and yields null, which callers must handle.
            if (entry.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                result = exportFileProcessorCommon.GetEncryptedExtractedZipStream(zipFile, entry, backingFileOperation);
            }
            else
            {
                logger.Warn("Ignoring unknown file type {entryName}", entry.Name);
            }

            return result;
        }

        /// <summary>
        /// Processes a Vault Exported encrypted zip file. Extracts all entries and determines if these are mails or chat archives and processes them accordingly.
        /// </summary>
        /// <param name="userStatistics"></param>
        /// <param name="mailArchiveExporter"></param>
        /// <param name="exportInfo"></param>
        /// <param name="encryptedExportFile"></param>
        /// <param name="isChat"></param>
        public void ProcessMailContentZipStream(
           IUserStatistics userStatistics, IMailArchiveExporter mailArchiveExporter, ProcessedExportInfo exportInfo, VaultEncryptedExportFile encryptedExportFile, bool isChat)
        {
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(mailArchiveExporter, nameof(mailArchiveExporter));
            ThrowIf.Argument.IsNull(exportInfo, nameof(exportInfo));
            ThrowIf.Argument.IsNull(encryptedExportFile, nameof(encryptedExportFile));

            var entryType = isChat ? "Chat" : "Mail";
            logger.Debug("Processing Export {entryType} Zip stream {streamName}", entryType, encryptedExportFile.BackingFilePath);

            try
            {
                // The stream is replaced before ZipFile is constructed, because reading a zip
                // archive means seeking to its central directory at the end. The reassignment also
                // changes which stream the catch logs.
                if (encryptedExportFile.Stream != null && !encryptedExportFile.Stream.CanSeek) //zipfile requires a seekable stream
                {
                    logger.Debug("Processing Export {entryType} Zip stream {streamName} - Copy to temp stream in order to be able to seek", entryType, encryptedExportFile.BackingFilePath);
                    encryptedExportFile = exportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(encryptedExportFile);
                }

                // each zip entries has an eml (or ics) mail entry (and now each user has its own zip file)
                var zipFile = new ZipFile(encryptedExportFile.Stream);
                // The ZipFile is built inside the try, so a constructor failure on a corrupt
                // archive still reaches the catch below.
                using (zipFile)
                {
                    // Every entry is sent to the exporter in archive order, with one status update
                    // per entry, and no entry is filtered by name here.
                    foreach (ZipEntry entry in zipFile)
                    {
                        var msg = $"{entryType} Zip Archive processing: {entry.Name}";
                        logger.Info(msg);
                        userStatistics.UpdateStatus(msg);

                        // Each entry stream is disposed before the next entry is opened, so only
                        // one entry is being read at a time.
                        using (Stream inputStream = zipFile.GetInputStream(entry))
                        {
                            mailArchiveExporter.ProcessStream(inputStream, entry.Name, "application/octet-stream", exportInfo.HasItemMetaData, isChat);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is rethrown, so one failing entry aborts the rest of the archive
                // instead of skipping ahead.
                logger.Error(exc, "Error processing Zip {EntryType} Archive stream {zipBackingFile}", entryType, encryptedExportFile.BackingFilePath);
                throw;
            }
        }

        /// <summary>
        /// process file meta infos (csv,xml) -  NOT mail data (which is encrypted zip content)
        /// </summary>
        /// <param name="export"></param>
        /// <param name="processedExportInfo"></param>
        /// <param name="file"></param>
        public void ProcessFile(
           Export export, ProcessedExportInfo processedExportInfo,
           CloudStorageFile file)
        {
            ThrowIf.Argument.IsNull(export, nameof(export));
            ThrowIf.Argument.IsNull(processedExportInfo, nameof(processedExportInfo));
            ThrowIf.Argument.IsNull(file, nameof(file));
            ThrowIf.Argument.IsEmpty(file.ObjectName, nameof(file.ObjectName));

            // Lowercasing lets the case labels match however the name is cased.
            string extension = Path.GetExtension(file.ObjectName).ToLower();

            if (!exportFileProcessorCommon.IsDesiredFileExtension(extension))
            {
                logger.Trace("Skipping un-needed Export Component in Matter {MatterId}/Export {ExportId} file: {FileName}", export.MatterId, export.Id, file.ObjectName);
                return;
            }
            // A file with no reported size is logged as 0.
            logger.Trace("Processing Export Component in Matter {MatterId}/Export {ExportId} file: {FileName} ({FileSize})", export.MatterId, export.Id, file.ObjectName, file.Size ?? 0);
            // Assigned by each using statement below, which disposes the download at the end of
            // its case even when parsing throws.
            VaultEncryptedExportFile stream = null;
            switch (extension)
            {
                case ".zip":
                    {
                        processedExportInfo.ArchiveFiles.Add(new VaultArchiveFileModel()
                        {
                            Export = export,
                            File = file
                        });
                        break;
                    }

                case ".xml":
                    {
                        using (stream = exportFileProcessorCommon.DownloadVaultExportFile(export, file))
                        {
                            // Every admitted XML file is parsed here, not only an error file.
                            // HasItemMetaData becomes true once parsing succeeds, and a parse
                            // failure propagates out of ProcessFile.
                            processedExportInfo.HasItemMetaData = VaultExportResultContainsMessageId(stream.Stream);
                        }

                        break;
                    }

                case ".csv":
                    {
                        using (stream = exportFileProcessorCommon.DownloadVaultExportFile(export, file))
                        {
                            // Both CSV kinds append, so rows gather across every results.csv and
                            // errors.csv in the export. A CSV matching neither suffix is
                            // downloaded and disposed unread.
                            if (file.ObjectName.EndsWith("results.csv", StringComparison.OrdinalIgnoreCase))
                            {
                                var results = exportFileProcessorCommon.CSVFileToObjects<OldExportCSVResult>(stream.Stream);
                                processedExportInfo.OldCSVResults.AddRange(results);
                            }
                            else if (file.ObjectName.EndsWith("errors.csv", StringComparison.OrdinalIgnoreCase))
                            {
                                var errors = exportFileProcessorCommon.CSVFileToObjects<ExportCSVError>(stream.Stream, true, true);
                                processedExportInfo.OldErrors.AddRange(errors);
                            }
                        }

                        break;
                    }

                // Any other extension the filter admits is ignored.
                default:
                    return;

            }
        }

        /// <summary>
        /// Returns true only when the XML parses through and the documents are handled. It never
        /// returns false: failures log a warning and rethrow.
        /// </summary>
        private bool VaultExportResultContainsMessageId(Stream inputStream)
        {
            ThrowIf.Argument.IsNull(inputStream, nameof(inputStream));

            try
            {
                logger.Trace("Parsing Vault Export Results");

                inputStream.Seek(0, System.IO.SeekOrigin.Begin);
                // CloseInput = false keeps the stream open when the reader is disposed, leaving
                // disposal to the caller's using block; whitespace nodes are skipped.
                var settings = new XmlReaderSettings() { IgnoreWhitespace = true, CloseInput = false };
                using (var reader = XmlReader.Create(inputStream, settings))
                {
                    // Reads the Document elements into Document objects and passes them to
                    // ProcessDocumentsIDs before reporting success.
                    var documents = reader.ReadXml<Document>("Document");
                    ProcessDocumentsIDs(documents);
                    return true;
                }
            }
            catch (Exception exp)
            {
                logger.Warn(exp, "Parsing of Export Result XML Failed with Error:\r\n {XmlErrorMessage}", exp.Message);
                throw;
            }
        }

        /// <summary>
        /// Document Tags can have null values, so to get the values easily, use this helper method.
        /// Extracts the tag that we need from a list of tags
        /// </summary>
        /// <param name="documentTags"></param>
        /// <param name="tagName"></param>
        /// <param name="cleanTags"></param>
        /// <returns></returns>
        private string ExtractDocumentTagValue(Tag[] documentTags, string tagName, bool cleanTags)
        {
            string value = tagName;
            // Takes the first tag whose name matches case-insensitively. With no match the tag is
            // null, so the result is null, or whatever CleanLabels returns for null.
            var tag = documentTags.FirstOrDefault(t => t.TagName.Equals(value, StringComparison.OrdinalIgnoreCase));

            // When cleanTags is set, the raw tag value goes through the shared label cleaner;
            // otherwise it is returned untouched.
            if (cleanTags)
            {
                return exportFileProcessorCommon.CleanLabels(tag?.TagValue);
            }
            else
            {
                return tag?.TagValue;
            }
        }
    }
}
