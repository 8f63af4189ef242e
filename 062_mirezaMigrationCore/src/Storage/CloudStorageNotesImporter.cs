using System;
using System.Text;
using NLog;
using mireza.Common;

namespace mireza.Migration.Core.Storage
{
    /// <summary>
    /// Exports a user's notes to cloud storage: one object holding the note body (HTML when the
    /// note has one, else plain text) and one JSON metadata object per note, like the task importer.
    /// </summary>
    public class CloudStorageNotesImporter : CloudStorageImporter
    {
        private static readonly Logger _logger = LogManager.GetLogger("CloudStorageNotesImporter");

        public CloudStorageNotesImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics,
            CloudStorageService storageService)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Notes, typeof(InternalNote))
        {
        }

        /// <summary>
        /// Nothing has to be prepared before the notes are processed; kept for the callers that
        /// initialise every importer first.
        /// </summary>
        public void Init()
        {
        }

        public void ProcessNotes()
        {
            _userStatistics.UpdateStatus("Storage | Notes Backup", MigrationState.InProgress);
            _logger.Info("Storage | Notes Backup");
            try
            {
                var entries = _dbAccess.GetEntries(nameof(InternalNote.UserId), _userId);
                _logger.Debug("Migration Items: {NotesCount}", entries.Length);
                foreach (var tableEntry in entries)
                {
                    if (Controller.Stop)
                    {
                        throw new CoreImportException("Migration Canceled!");
                    }

                    string reference = string.Empty;
                    try
                    {
                        var note = new InternalNote(_configuration, _userId);
                        note.Load(tableEntry.Id);
                        reference = note.Subject;
                        ExportNote(note);

                        var success = new BatchResult(note.Id, 200, "Note successfully exported.", reference);
                        ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                            new BatchResult[] { success }, MessageType.Note, new IImportMessage[] { new ImportMessageBase(note.Id, 0) }, _userId, false, false, true);
                    }
                    catch (Exception ex) when (!(ex is CoreImportException))
                    {
                        _logger.Warn(ex, "Note export failed: {Message}", ex.Message);
                        var error = new BatchResult(tableEntry.Id, 500, ex.Message, reference);
                        ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
                            new BatchResult[] { error }, MessageType.Note, _userId);
                    }
                }
            }
            catch (Exception x)
            {
                _logger.Error(x, "Error getting Notes for User: {UserId}: {Message}", _userId, x.Message);
                throw x as CoreImportException ?? new CoreImportException($@"Error getting Notes: {x.Message}", x);
            }
        }

        private void ExportNote(InternalNote note)
        {
            var dataReference = BuildContentReferences(true, note.Id, StorageObjectType.Notes);
            var body = !string.IsNullOrEmpty(note.BodyHtmlText) ? note.BodyHtmlText : note.BodyPlainText ?? string.Empty;
            _storageService.UploadObject(dataReference.File, Encoding.UTF8.GetBytes(body), true);

            using (var jsonStream = _storageService.GenerateJsonMetaDataStream(note, Newtonsoft.Json.Formatting.Indented, new ExcludeContentContractResolver()))
            {
                _storageService.UploadObject(dataReference.Json, jsonStream, false, null);
            }
        }
    }
}
