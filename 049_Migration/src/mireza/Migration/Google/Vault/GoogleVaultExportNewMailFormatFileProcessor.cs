/*
 * Handles Google Vault exports in the newer mail layout, where each archive entry is a single .eml
 * message. ProcessFile sorts the export's cloud files by extension: zip archives are queued in
 * ProcessedExportInfo.ArchiveFiles, errors.xml is deserialized into NewErrors, results.csv rows
 * are appended to NewCSVResults, and _metadata.csv rows are bulk-written to the cache and set
 * HasItemMetaData. Later, ExtractMailContentZipStream pulls .eml entries out of a queued archive.
 * ProcessMailContentZipStream then hands each resulting stream to the mail archive exporter with
 * the current HasItemMetaData value, so the flag reflects only metadata files that were processed
 * before that call.
 */
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.Cache;
using mireza.Migration.Core.EmailArchive;
using Google.Apis.Vault.v1.Data;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace mireza.Migration.Google.Vault
{
    using Export = global::Google.Apis.Vault.v1.Data.Export;
    public class GoogleVaultExportNewMailFormatFileProcessor : IGoogleVaultExportFileProcessor
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared helper that does the downloading, entry extraction, CSV parsing, label cleaning
        /// and cache writes this class needs. It is injected and must not be null.
        /// </summary>
        private readonly IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon;
       
        public GoogleVaultExportNewMailFormatFileProcessor(IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon)
        {
            this.exportFileProcessorCommon = exportFileProcessorCommon ?? throw new ArgumentNullException(nameof(exportFileProcessorCommon));
        }

        /// <summary>
        /// This processor always returns true, which marks it as the one for the new export
        /// mechanism; the old-format processor returns false.
        /// </summary>
        public bool UseNewExportMechanism => true;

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

            // Only .eml entries are extracted, compared case-insensitively. Any other entry logs a
            // warning and yields a null result, which callers must expect.
            if (entry.Name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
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
                // A non-seekable stream is swapped for the one returned by
                // OpenCryptoStreamThatDeletesOnDispose. Because the variable is reassigned, the
                // using below disposes the replacement and the catch logs the replacement's
                // BackingFilePath.
                if (encryptedExportFile.Stream != null && !encryptedExportFile.Stream.CanSeek) //zipfile requires a seekable stream
                {
                    logger.Debug("Processing Export {entryType} Zip stream {streamName} - Copy to temp stream in order to be able to seek", entryType, encryptedExportFile.BackingFilePath);
                    encryptedExportFile = exportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(encryptedExportFile);
                }

                // each zip entries has an eml (or ics) mail entry (and now each user has its own zip file)                
                using (encryptedExportFile.Stream)
                {
                    var msg = $"{entryType} Zip Archive processing: {encryptedExportFile.Name}";
                    logger.Info(msg);
                    userStatistics.UpdateStatus(msg);

                    // The whole file stream goes to the exporter as one item, under the file's
                    // name and with a generic octet-stream content type. HasItemMetaData tells the
                    // exporter whether label metadata from _metadata.csv was cached.
                    mailArchiveExporter.ProcessStream(encryptedExportFile.Stream, encryptedExportFile.Name, "application/octet-stream", exportInfo.HasItemMetaData, isChat);
                }

            }
            catch (Exception exc)
            {
                // Failures are logged with the backing file path and rethrown unchanged. By the
                // time this catch runs, the using block has already disposed the stream.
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

            // Lowercasing lets the filter and the case labels below match however the name is
            // cased. A name with no extension yields an empty string.
            var extension = Path.GetExtension(file.ObjectName).ToLower();

            // Files the shared helper rejects by extension are skipped before any download
            // happens.
            if (!exportFileProcessorCommon.IsDesiredFileExtension(extension))
            {
                logger.Trace("Skipping un-needed Export Component in Matter {MatterId}/Export {ExportId} file: {FileName}", export.MatterId, export.Id, file.ObjectName);
                return;
            }

            // Holds whichever downloaded file is open, so the finally block can dispose it on
            // every path, including exceptions thrown during parsing.
            VaultEncryptedExportFile csvStream = null;

            try
            {
                switch (extension)
                {
                    case ".zip":
                        {
                            // Zip archives are not downloaded here; only the export and file
                            // reference are queued for the later mail-content pass.
                            processedExportInfo.ArchiveFiles.Add(new VaultArchiveFileModel()
                            {
                                Export = export,
                                File = file
                            });
                            break;
                        }

                    case ".xml":
                        {
                            // Only a name ending in errors.xml is downloaded and parsed, and other
                            // XML files fall through without a download. The parsed result
                            // replaces NewErrors rather than adding to it.
                            if (file.ObjectName.EndsWith("errors.xml", StringComparison.OrdinalIgnoreCase))
                            {
                                csvStream = exportFileProcessorCommon.DownloadVaultExportFile(export, file);
                                processedExportInfo.NewErrors = DeserializeVaultExportErrorXmlFile(csvStream.Stream);
                            }

                            break;
                        }

                    case ".csv":
                        {
                            // The download happens before the name check. The suffix then decides
                            // which row type the CSV is parsed into, and a CSV matching neither
                            // suffix is disposed unread.
                            csvStream = exportFileProcessorCommon.DownloadVaultExportFile(export, file);

                            if (file.ObjectName.EndsWith("results.csv", StringComparison.OrdinalIgnoreCase))
                            {
                                var newCSVObj = exportFileProcessorCommon.CSVFileToObjects<NewExportCSVResult>(csvStream.Stream, true);
                                // AddRange appends, so result rows accumulate across every
                                // results.csv in the export.
                                processedExportInfo.NewCSVResults.AddRange(newCSVObj);
                            }
                            else if (file.ObjectName.EndsWith("_metadata.csv", StringComparison.OrdinalIgnoreCase))
                            {
                                var newMetaDataObj = exportFileProcessorCommon.CSVFileToObjects<MailExportCSVMetaData>(csvStream.Stream, true);
                                // HasItemMetaData is overwritten with this file's outcome, so an
                                // empty metadata file sets it back to false.
                                processedExportInfo.HasItemMetaData = ProcessMailExportCSVMetaData(newMetaDataObj);
                            }

                            break;
                        }

                    default:
                        // Any other extension the filter admits returns here; the finally block
                        // still runs, with csvStream still null.
                        return;

                }
            }
            finally
            {
                csvStream?.Dispose();
            }
        }


        /// <summary>
        /// Saves meta data into secondary cache DB.
        /// </summary>
        /// <param name="exportData"></param>
        /// <returns>true is meta data is retrieved, false if not</returns>
        private bool ProcessMailExportCSVMetaData(
            IEnumerable<MailExportCSVMetaData> exportData)
        {
            // Becomes true once any batch is written, so the result says whether at least one
            // metadata row reached the cache. Empty input returns false.
            var postProcessingNeeded = false;
            var customDataCacheList = new List<InternalObjectCache>();
            foreach (var metaData in exportData)
            {
                // Each cache key is the message id in angle brackets followed by the
                // PostProcessMetaData suffix, and the value is the cleaned label text. Later
                // lookups must build the key the same way.
                customDataCacheList.Add(exportFileProcessorCommon.CreateObjectCache(MessageIdHelper.WrapInAngleBrackets(metaData.Rfc822MessageId) + CacheConstants.PostProcessMetaData, exportFileProcessorCommon.CleanLabels(metaData.Labels)));

                // Run batch size of 10000 insert
                if (customDataCacheList.Count == 10000)
                {
                    exportFileProcessorCommon.BulkInsertCachedObjects(customDataCacheList);
                    // Clearing after the insert lets the list be reused for the next batch without
                    // resending rows.
                    customDataCacheList.Clear();
                    postProcessingNeeded = true;
                }
            }

            // Sends the final partial batch. It is skipped when the row count is an exact multiple
            // of 10000, because the loop has already flushed everything.
            if (customDataCacheList.Count > 0)
            {
                exportFileProcessorCommon.BulkInsertCachedObjects(customDataCacheList);
                postProcessingNeeded = true;
            }

            return postProcessingNeeded;
        }

        private Errors DeserializeVaultExportErrorXmlFile(Stream inputStream)
        {
            ThrowIf.Argument.IsNull(inputStream, nameof(inputStream));

            try
            {
                logger.Trace("Parsing Export Error Log");

                // Rewinds so the serializer reads from the beginning, whatever the stream's
                // position. A stream that cannot seek throws here, and the catch below logs and
                // rethrows that exception.
                inputStream.Seek(0, System.IO.SeekOrigin.Begin);
                var serializer = new XmlSerializer(typeof(Errors));
                // XmlSerializer raises UnknownElement for elements that have no matching member;
                // the handler keeps those elements instead of letting them be dropped.
                serializer.UnknownElement += DeserializationHandler;
                return (Errors)serializer.Deserialize(inputStream);

            }
            catch (Exception except)
            {
                // The rethrow ends ProcessFile for this file, after its finally block disposes the
                // download.
                logger.Warn(except, "Parsing of Export Result XML Failed with Error:\r\n {XmlErrorMessage}", except.Message);
                throw;
            }
        }

        /// <summary>
        /// Captures unmapped elements into the ErrorsBase object being filled. For objects of any
        /// other type, the element is ignored.
        /// </summary>
        private void DeserializationHandler(object src, XmlElementEventArgs e)
        {
            try
            {
                if (e.ObjectBeingDeserialized is ErrorsBase err)
                {
                    if (err.ElementsDictionary == null)
                    {
                        // The dictionary is created on the first unmapped element, so it stays
                        // null when the XML has none.
                        err.ElementsDictionary = new Dictionary<string, string>();
                    }

                    // this is a file wide error, hence we store it separately
                    var errorkey = string.Format("{0}_{1}", e.Element.Name, Guid.NewGuid());
                    // The GUID suffix makes each key unique: two Error elements give Error_<guid1>
                    // and Error_<guid2>, so Dictionary.Add never sees a duplicate. The value kept
                    // is the element's inner XML, without its own tag.
                    err.ElementsDictionary.Add(errorkey, e.Element.InnerXml);
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged with the source line number and swallowed, so one bad
                // element does not abort deserialization.
                logger.Error(exc, "Error parsing Export Results Line {erroLineNumber}\r\n", e.LineNumber);
            }
        }
    }
}
