/*
 * Exports PST sticky notes for one user as internal note records. Each note is keyed by its entry
 * id and user. It is skipped if migration history already holds that key or if the same key was
 * already handled by this exporter. Otherwise it is saved unless a record under its Id-based key
 * already exists. The outcome is recorded as an export result and counted in the user statistics.
 */
using System;
using System.Linq;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Pst;
using Independentsoft.Pst;
using NLog;
using Resources = mireza.Migration.Pst.Resources;

internal sealed class NoteItemExporter :
	PstItemExporterBase<Note>
{
	/// <summary>
	/// Keys already processed by this exporter instance; a repeated key makes Add fail and the note
	/// is skipped silently.
	/// </summary>
	private readonly HybridSet<string?> _allowedItems = new(false);

	public NoteItemExporter(Configuration configuration, UserConfiguration user, UserStatistics userStatistics) :
		base(configuration)
	{
		_user = user;
		this.userStatistics = userStatistics;
		_userId = user.ImportName;
	}

	private static readonly Logger logger = LogManager.GetLogger("Migration.Notes");

	/// <summary>
	/// Example: id "abc" and user "u1" give "note_abc_u1".
	/// </summary>
	public string BuildRecordKey(string id, string userid)
	{
		return string.Format("note_{0}_{1}", id, userid);
	}

	/// <summary>
	/// Notes create no address book, so this override does nothing.
	/// </summary>
	public override void CreateAddressBook(Folder folder, string itemId)
	{
	}


	public override void ExportItem(Note note, UserStatistics stats, Folder folder, string folderName)
	{
		// The history and duplicate checks use a key built from the base64 entry id, while the
		// existence check and the saved record use a key built from note.Id.
		var id = BuildRecordKey(Convert.ToBase64String(note.EntryId), _userId);

		logger.Debug("Work on note {0}", id);

		if (id == null)
		{
			logger.Warn("Unable to generate note id for item. Skipping!");
			return;
		}

		// A note already in migration history is recorded as already migrated and is not processed
		// further.
		if (
			DIProvider.Resolve<IMigrationHistoryWorkerManager>()
				.HadHistoryResult(_configuration, _userId, id))
		{
			logger.Debug("Have a history item note {0}", id);

			ItemResult.SaveAlreadyMigratedResult(_configuration, stats, id, _userId, MessageType.Note, true, true,
				StringDecoder.Resolve(-315401328));
			return;
		}

		var notesResult = new ItemResultExport(_configuration, _userId)
		{
			Id = id,
			UserId = _userId,
			DetailedType = MessageType.Note.ToString()
		};

		// The duplicate check runs after the history check, so a repeated note that is already in
		// history is still reported as already migrated each time.
		if (!_allowedItems.Add(id))
			return;

		try
		{
			var existing = IsExisting(BuildRecordKey(note.Id.ToString(), _userId), _userId);
			if (!existing)
			{
				logger.Debug("Lookup for {0} external id not found", id);
				var item = BuildInternalNote(note, folderName);

				logger.Debug("InternalNote {0} constructed", id);

				item.ParentFolder = folderName;

				notesResult.Details = string.Format(Resources.NotesCollection_ProcessItem_Note___0__has_been_processed_, item.Subject);

				// Success is counted only when Save returns true; a false return records no result
				// and no statistic.
				existing = item.Save();
				++contactsCreated;
			}
			else
			{
				// An existing record is reported with code 201 and still counted as a success,
				// because existing stays true.
				notesResult.Code = 201;
				notesResult.Reason = Resources.NotesCollection_ProcessItem_Already_exists_;
			}

			if (existing)
			{
				notesResult.Save(true, true);

				stats.NoteExportSuccess++;
			}
		}
		catch (Exception e)
		{
			// Any failure is counted, saved with code 500 and the exception message, and logged,
			// so the export of other notes continues.
			stats.NoteExportFailure++;

			notesResult.Code = 500;
			notesResult.Reason = e.Message;
			notesResult.Save(true, true);
			logger.Warn(e, "Error creating note {0}", id);
		}
	}

	private bool IsExisting(string id, string userId)
	{
		var note = new InternalNote(_configuration, userId)
		{
			Id = id
		};

		return note.Exists();
	}

	/// <summary>
	/// Builds the record under the note.Id-based key, casts the position and size values to int,
	/// and replaces null bodies with empty strings.
	/// </summary>
	protected InternalNote BuildInternalNote(Note note, string folder)
	{
		var nit = new InternalNote(_configuration, _userId)
		{
			Id = BuildRecordKey(note.Id.ToString(), _userId),
			Subject = note.Subject,
			TopPos = (int)note.Top,
			WidthPos = (int)note.Width,
			Height = (int)note.Height,
			LeftPos = (int)note.Left,
			Color = (InternalNote.NoteColor)note.Color,
			LastModifiedTime = note.LastModificationTime,
			BodyHtmlText = note.BodyHtmlText ?? string.Empty,
			BodyPlainText = note.Body ?? string.Empty
		};

		// Each category name becomes a ColoredCategory that carries only its name; when there are
		// no categories, the record's Categories value is left as it is.
		if (note.Categories != null)
			nit.Categories = note.Categories.Select(cl => new ColoredCategory
			{
				Name = cl,
			}).ToList();

		return nit;
	}
}
