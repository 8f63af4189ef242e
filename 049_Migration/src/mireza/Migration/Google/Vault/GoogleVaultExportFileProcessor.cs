/*
 * Sorts the files of a Google Vault export and feeds their contents into a shared
 * ProcessedExportInfo. ProcessFile filters on the lowercased extension. Zip files are only queued
 * in ArchiveFiles. CSV files are downloaded and parsed by name suffix into result, error or
 * label-cache data. Files with the Vault message extension are parsed as XML into MessageErrors or
 * document metadata. Helpers return the downloaded stream, so ProcessFile disposes it in one
 * place. Separately, ExtractMailContentZipStream extracts .json archive entries and
 * ProcessMailContentZipStream passes such a stream to a mail archive exporter.
 */
using mireza.Common;
using mireza.Common.Extensions;

using mireza.Migration.Core;
using mireza.Migration.Core.EmailArchive;

using ICSharpCode.SharpZipLib.Zip;

using Google.Apis.Vault.v1.Data;

using NLog;

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace mireza.Migration.Google.Vault;
using Export = global::Google.Apis.Vault.v1.Data.Export;

/// <summary>
/// Handles the processing of GoogleVault Export.
/// </summary>
public partial class GoogleVaultExportFileProcessor : IGoogleVaultExportFileProcessor
{
    /// <summary>
    /// Performs the downloads, stream opening, CSV parsing and cache inserts; this class decides
    /// which to call and where the results go.
    /// </summary>
    private readonly IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon;

    private static readonly Logger logger = LogManager.GetLogger("GoogleVaultExportFileProcessor");

    public GoogleVaultExportFileProcessor(IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon)
    {
        this.exportFileProcessorCommon = exportFileProcessorCommon ?? throw new ArgumentNullException(nameof(exportFileProcessorCommon));
    }

    /// <summary>
    /// Only entries whose name ends in .json, in any letter case, are extracted; any other entry is
    /// logged as a warning and null is returned.
    /// </summary>
    public VaultEncryptedExportFile
        ExtractMailContentZipStream(
            ZipFile zipFile,
            ZipEntry entry,
            BackingFileOperation backingFileOperation)
    {
        ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));
        ThrowIf.Argument.IsNull(entry, nameof(entry));

        VaultEncryptedExportFile vaultEncryptedExportFile = null;

        if (entry.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            vaultEncryptedExportFile = exportFileProcessorCommon.GetEncryptedExtractedZipStream(
                zipFile, entry, backingFileOperation);
        else
            logger.Warn("Unknown extension Type {0}", entry.Name);

        return vaultEncryptedExportFile;
    }

    public void ProcessMailContentZipStream(
        IUserStatistics userStatistics,
        IMailArchiveExporter mailArchiveExporter,
        ProcessedExportInfo exportInfo,
        VaultEncryptedExportFile encryptedExportFile,
        bool isChat)
    {
        ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
        ThrowIf.Argument.IsNull(mailArchiveExporter, nameof(mailArchiveExporter));
        ThrowIf.Argument.IsNull(exportInfo, nameof(exportInfo));
        ThrowIf.Argument.IsNull(encryptedExportFile, nameof(encryptedExportFile));

        string exportTypeName = isChat ? "chat" : "message";

        logger.Debug("GoogleVaultExportFileProcessor_ProcessingVaultExportStream {0} {1}", exportTypeName, encryptedExportFile.BackingFilePath);

        try
        {
            // A stream that cannot seek is replaced through OpenCryptoStreamThatDeletesOnDispose,
            // which swaps the whole export file object used from here on, including its Name.
            if (encryptedExportFile.Stream != null && !encryptedExportFile.Stream.CanSeek)
            {
                logger.Debug("GoogleVaultExportFileProcessor_ProcessingVaultExportStream_SeekingStream {0} {1}", exportTypeName, encryptedExportFile.BackingFilePath);
                encryptedExportFile = exportFileProcessorCommon.OpenCryptoStreamThatDeletesOnDispose(encryptedExportFile);
            }

            // The using disposes the stream whether ProcessStream succeeds or throws.
            using (encryptedExportFile.Stream)
            {
                string fileNameMessage = $"GoogleVaultExportFileProcessor_ExportMessage {exportTypeName}: " + encryptedExportFile.Name;

                logger.Info(fileNameMessage);
                userStatistics.UpdateStatus(fileNameMessage, MigrationState.InProgress);

                mailArchiveExporter.ProcessStream(
                    encryptedExportFile.Stream,
                    encryptedExportFile.Name,
                    GoogleConsts.MyVaultDomain,
                    exportInfo.HasItemMetaData,
                    isChat);
            }
        }
        catch (Exception ex)
        {
            // Failures are logged with the backing file path and rethrown unchanged, so the caller
            // still sees the original exception.
            logger.Error(
                ex,
                "GoogleVaultExportFileProcessor_Processing Vault Export Stream Message {0} {1}",
                exportTypeName,
                encryptedExportFile.BackingFilePath);

            throw;
        }
    }

    /// <summary>
    /// Files ending in the message CSV suffix are read as an XML Errors document into
    /// MessageErrors; any other file is read as XML metadata and sets HasItemMetaData. The stream
    /// is returned for the caller to dispose.
    /// </summary>
    private VaultEncryptedExportFile DownloadAndProcessMsgContent(
        Export export,
        ProcessedExportInfo processedExportInfo,
        CloudStorageFile file)
    {
        ThrowIf.Argument.IsNull(export, nameof(export));
        ThrowIf.Argument.IsNull(processedExportInfo, nameof(processedExportInfo));
        ThrowIf.Argument.IsNull(file, nameof(file));
        ThrowIf.Argument.IsEmpty(file.ObjectName, nameof(file.ObjectName));

        VaultEncryptedExportFile vaultEncryptedExportFile = null;

        if (file.ObjectName.EndsWith(GoogleConsts.MsgCsvSuffixFile, StringComparison.OrdinalIgnoreCase))
        {
            vaultEncryptedExportFile = exportFileProcessorCommon.DownloadVaultExportFile(export, file, false);
            processedExportInfo.MessageErrors = DeserializeErrorsFromPromExport(vaultEncryptedExportFile.Stream);
        }
        else
        {
            vaultEncryptedExportFile = exportFileProcessorCommon.DownloadVaultExportFile(export, file, false);
            processedExportInfo.HasItemMetaData = GoogleVaultXmlMetaDataProcessor(vaultEncryptedExportFile.Stream);
        }

        return vaultEncryptedExportFile;
    }

    /// <summary>
    /// The file is downloaded before its name is checked, so a file matching none of the four
    /// suffixes is returned unparsed. Suffixes are tested in order, and the first match wins. Each
    /// callback receives the exportInfo and the parsed rows.
    /// </summary>
    private VaultEncryptedExportFile DownloadAndProcessCsvContent(
        Export export,
        ProcessedExportInfo processedExportInfo,
        CloudStorageFile file)
    {
        ThrowIf.Argument.IsNull(export, nameof(export));
        ThrowIf.Argument.IsNull(processedExportInfo, nameof(processedExportInfo));
        ThrowIf.Argument.IsNull(file, nameof(file));
        ThrowIf.Argument.IsEmpty(file.ObjectName, nameof(file.ObjectName));

        VaultEncryptedExportFile vaultEncryptedExportFile = exportFileProcessorCommon.DownloadVaultExportFile(export, file, false);

        if (file.ObjectName.EndsWith(GoogleConsts.MsgCsvSuffixFile, StringComparison.OrdinalIgnoreCase))
        {
            exportFileProcessorCommon.CSVFileToObjects<MessageCSVResult>(
                vaultEncryptedExportFile.Stream,
                processedExportInfo,
                (exportInfo, results) =>
                {
                    ThrowIf.Argument.IsNull(exportInfo, nameof(exportInfo));
                    ThrowIf.Argument.IsNull(results, nameof(results));
                    // The null-conditional append drops the rows when MessageCSVResults was never
                    // created; the Drive handlers below behave the same way.
                    exportInfo.MessageCSVResults?.AddRange(results);
                },
                hasHeader: true,
                isError: false);
        }
        else if (file.ObjectName.EndsWith(GoogleConsts.MsgCsvLabelFile, StringComparison.OrdinalIgnoreCase))
        {
            exportFileProcessorCommon.CSVFileToObjects<MessageCSVMetaData>(
                vaultEncryptedExportFile.Stream,
                processedExportInfo,
                SetMessageCsvMetaData,
                hasHeader: true,
                isError: false);
        }
        else if (file.ObjectName.EndsWith(GoogleConsts.DriveCsvSuffixResultsFile, StringComparison.OrdinalIgnoreCase))
        {
            exportFileProcessorCommon.CSVFileToObjects<DriveCSVResult>(
                vaultEncryptedExportFile.Stream,
                processedExportInfo,
                AddDriveCsvResults,
                hasHeader: true,
                isError: false);
        }
        else if (file.ObjectName.EndsWith(GoogleConsts.DriveCsvSuffixErrorsFile, StringComparison.OrdinalIgnoreCase))
        {
            exportFileProcessorCommon.CSVFileToObjects<DriveCSVError>(
                vaultEncryptedExportFile.Stream,
                processedExportInfo,
                AddDriveCsvErrors,
                hasHeader: true,
                isError: true);
        }

        return vaultEncryptedExportFile;
    }

    /// <summary>Processes a google vault export file.</summary>
    public void ProcessFile(Export export, ProcessedExportInfo processedExportInfo, CloudStorageFile file)
    {
        ThrowIf.Argument.IsNull(export, nameof(export));
        ThrowIf.Argument.IsNull(processedExportInfo, nameof(processedExportInfo));
        ThrowIf.Argument.IsNull(file, nameof(file));
        ThrowIf.Argument.IsEmpty(file.ObjectName, nameof(file.ObjectName));

        // The extension is lowercased before filtering and switching, so ".ZIP" and ".zip" take
        // the same path.
        string ext = Path.GetExtension(file.ObjectName).ToLower();

        if (!exportFileProcessorCommon.IsDesiredFileExtension(ext))
        {
            logger.Trace("GoogleVaultExportFileProcessor_NonMatchCSVFile: matterId:{0} exportId:{1} fileName:{2}",
                export.MatterId, export.Id, file.ObjectName);
            return;
        }

        VaultEncryptedExportFile stream = null;

        try
        {
            switch (ext)
            {
                // Archives are not downloaded here; they are recorded with their export, and
                // stream stays null.
                case GoogleConsts.VaultZipFileExtension:
                    processedExportInfo.ArchiveFiles.Add(new VaultArchiveFileModel()
                    {
                        Export = export,
                        File = file,
                    });
                    break;
                case GoogleConsts.VaultCsvFileExtension:
                    stream = DownloadAndProcessCsvContent(export, processedExportInfo, file);
                    break;
                case GoogleConsts.VaultMsgFileExtension:
                    stream = DownloadAndProcessMsgContent(export, processedExportInfo, file);
                    break;
            }
        }
        finally
        {
            // Disposes the stream a helper returned; for archives, and for desired extensions
            // matching no case, it is null and nothing happens.
            stream?.Dispose();
        }
    }

    private void AddDriveCsvResults(ProcessedExportInfo exportInfo, List<DriveCSVResult> results)
    {
        ThrowIf.Argument.IsNull(exportInfo, nameof(exportInfo));
        ThrowIf.Argument.IsNull(results, nameof(results));

        exportInfo.DriveCSVResults?.AddRange(results);
    }

    private void AddDriveCsvErrors(ProcessedExportInfo exportInfo, List<DriveCSVError> results)
    {
        ThrowIf.Argument.IsNull(exportInfo, nameof(exportInfo));
        ThrowIf.Argument.IsNull(results, nameof(results));

        exportInfo.DriveErrors?.AddRange(results);
    }

    #region Private Xml Processing

    /// <summary>Checks if the file has metadata.</summary>
    private bool GoogleVaultXmlMetaDataProcessor(Stream extractedFromExport)
    {
        // Either returns true or throws: the flag is set only after the Document elements are read
        // and passed to AddSqlDocumentMetaDataToList, and every exception is logged and rethrown.
        ThrowIf.Argument.IsNull(extractedFromExport, nameof(extractedFromExport));

        bool hasMetaData = false;

        try
        {
            logger.Trace("GoogleVaultExportFileProcessor_IsFileMetaDataPresent");

            // Parsing starts at the beginning whatever the stream's current position; a stream
            // that cannot seek throws here.
            extractedFromExport.Seek(0L, SeekOrigin.Begin);

            // CloseInput false keeps the stream open when the reader is disposed, leaving disposal
            // to ProcessFile.
            var xmlSettings = new XmlReaderSettings()
            {
                IgnoreWhitespace = true,
                CloseInput = false,
            };

            using (XmlReader reader = XmlReader.Create(extractedFromExport, xmlSettings))
            {
                var documents = reader.ReadXml<Document>(
                    GoogleConsts.MetaDataDocumentElementKey);

                AddSqlDocumentMetaDataToList(documents);
                hasMetaData = true;
            }
        }
        catch (Exception ex)
        {
            logger.Warn(
                ex,
                "Failed to process GoogleExport Metadata: {0}",
                ex.Message);
            throw;
        }

        return hasMetaData;
    }

    /// <summary>
    /// Deserializes the whole stream from the start as an Errors object. Unknown elements are
    /// collected by Serializer_UnknownElement, and any failure is logged and rethrown.
    /// </summary>
    private Errors DeserializeErrorsFromPromExport(Stream extractedFromExport)
    {
        ThrowIf.Argument.IsNull(extractedFromExport, nameof(extractedFromExport));

        try
        {
            logger.Trace("GoogleVaultExportFileProcessor_IsFileMetaDataPresent");

            extractedFromExport.Seek(0L, SeekOrigin.Begin);

            XmlSerializer serializer = new XmlSerializer(typeof(Errors));
            serializer.UnknownElement += Serializer_UnknownElement;

            return (Errors)serializer.Deserialize(extractedFromExport);
        }
        catch (Exception ex)
        {
            logger.Warn(
                ex,
                "Failed to process GoogleVault_Errors: {0}",
                ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Writes one cache object per CSV row, keyed by the Rfc822MessageId passed through
    /// WrapInAngleBrackets plus the attachment suffix, and holding the cleaned labels. Rows are
    /// inserted in bulk batches of up to 10000. Example: 25000 rows give inserts of 10000, 10000
    /// and then the remaining 5000. HasItemMetaData ends true if any insert ran, and an empty list
    /// sets it to false.
    /// </summary>
    private void SetMessageCsvMetaData(ProcessedExportInfo exportInfo, List<MessageCSVMetaData> metaData)
    {
        ThrowIf.Argument.IsNull(exportInfo, nameof(exportInfo));
        ThrowIf.Argument.IsNull(metaData, nameof(metaData));

        bool weHaveMetadata = false;

        List<InternalObjectCache> objectCaches = new List<InternalObjectCache>();

        foreach (var item in metaData)
        {
            objectCaches.Add(exportFileProcessorCommon.CreateObjectCache(
                $"{MessageIdHelper.WrapInAngleBrackets(item.Rfc822MessageId)}" + GoogleConsts.IdMessageAttachmentSuffix,
                exportFileProcessorCommon.CleanLabels(item.Labels)));

            if (objectCaches.Count == 10000)
            {
                exportFileProcessorCommon.BulkInsertCachedObjects(objectCaches);
                objectCaches.Clear();
                weHaveMetadata = true;
            }
        }

        // Flushes the rows left after the last full batch of 10000.
        if (objectCaches.Count > 0)
        {
            exportFileProcessorCommon.BulkInsertCachedObjects(objectCaches);
            weHaveMetadata = true;
        }


        // let's flag that we have data
        exportInfo.HasItemMetaData = weHaveMetadata;
    }

    #region xml Event Handler
    /// <summary>
    /// Handles elements the Errors type does not map. When the object being filled is an
    /// ErrorsBase, the element's inner XML is stored in its ElementsDictionary, which is created on
    /// first use.
    /// </summary>
    private void Serializer_UnknownElement(object sender, XmlElementEventArgs e)
    {
        ThrowIf.Argument.IsNull(e, nameof(e));
        try
        {
            ErrorsBase objectBeingDeserialized = e.ObjectBeingDeserialized as ErrorsBase;

            if (objectBeingDeserialized != null)
            {
                if (objectBeingDeserialized.ElementsDictionary == null)
                {
                    objectBeingDeserialized.ElementsDictionary = new Dictionary<string, string>();
                }

                // A new Guid in each key keeps repeated elements with the same name apart, since
                // Dictionary.Add throws on a duplicate key.
                string key = String.Format(
                    GoogleConsts.GoogleVault_UnKnown_XmlElement,
                    e.Element.Name,
                    Guid.NewGuid());

                objectBeingDeserialized.ElementsDictionary.Add(key, e.Element.InnerXml);
            }
        }
        catch (Exception exception)
        {
            // Errors are logged and not rethrown, so one bad element does not stop the
            // deserialization.
            logger.Error(exception, "Failed to process unknown xml element at line {0}", e.LineNumber);
        }
    }
    #endregion
    #endregion

    #region Private Helpers
    /// <summary>
    /// Finds the first tag whose name matches labelName, ignoring case, and returns its value,
    /// passed through CleanLabels when asked; when no tag matches, that value is null.
    /// </summary>
    private string cleanLabels(Tag[] tags, string labelName, bool returnTagValueCleaned)
    {
        Tag result = Array.Find(tags, element => element.TagName.Equals(labelName, StringComparison.OrdinalIgnoreCase));

        return returnTagValueCleaned
             ? exportFileProcessorCommon.CleanLabels(result?.TagValue)
             : result?.TagValue;
    }
    #endregion
}
