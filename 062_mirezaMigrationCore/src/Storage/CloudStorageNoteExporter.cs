using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using mireza.Common;
using NLog;

namespace mireza.Migration.Core.Storage
{
    /// <summary>
    /// Reads the notes that CloudStorageNotesImporter stored (metadata plus body object) and hands
    /// each on to the item exporter, like the task exporter.
    /// </summary>
    public class CloudStorageNoteExporter : CloudStorageExporter
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageNoteExporter));

        public CloudStorageNoteExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            UserStatistics userStatistics,
            CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Notes)
        {
        }

        /// <summary>
        /// Nothing has to be prepared before the notes are processed; kept for the callers that
        /// initialise every exporter first.
        /// </summary>
        public void Init()
        {
        }

        public void ProcessNotes()
        {
            _userStatistics.UpdateStatus("Processing notes", MigrationState.InProgress);
            _exportedIds = new HybridSet<string>(true);
            try
            {
                List<string> objects = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);
                foreach (string prefix in objects)
                {
                    _storageService.ListObjects(prefix, ExportNotes);
                }
            }
            catch (Exception ex)
            {
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Could not export notes.");
                }

                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }

        private void ExportNotes(List<InternalCloudStorageObject> cloudStorageObjects)
        {
            foreach (InternalCloudStorageObject cloudStorageObject in cloudStorageObjects)
            {
                if (Controller.Stop)
                    throw new Exception(@"ExportNote aborted, stop requested");

                InternalNote note = GetObjectFromMetadata<InternalNote>(cloudStorageObject.Id);
                if (note == null)
                {
                    _logger.Warn("Unable to get note info '{0}'", cloudStorageObject.Url);
                    continue;
                }

                if (!_exportedIds.Add(note.Id))
                    continue;

                using CloudStorageItemExporter itemExporter = new(_configuration, _userConfiguration, _userStatistics, note.Id, MessageType.Note);
                itemExporter.SaveNote(cloudStorageObject, note, GetNoteContent);
            }
        }

        /// <summary>
        /// Reads the stored body back into the note: HTML bodies (starting with '&lt;') into
        /// BodyHtmlText, other text into BodyPlainText.
        /// </summary>
        private void GetNoteContent(InternalCloudStorageObject cloudStorageObject, InternalNote note)
        {
            string refObjectName = cloudStorageObject.GetRefObjectName();
            using (Stream contentStream = _storageService.DownloadObject(refObjectName, StreamType.Data, (string)null).Stream)
            using (var reader = new StreamReader(contentStream, Encoding.UTF8, true))
            {
                var body = reader.ReadToEnd();
                if (body.TrimStart().StartsWith("<", StringComparison.Ordinal))
                    note.BodyHtmlText = body;
                else
                    note.BodyPlainText = body;
            }
        }
    }
}
