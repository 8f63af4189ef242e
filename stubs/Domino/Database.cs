// Stand-in for the Lotus Notes/Domino COM API: databases and views kept in a folder (see Store.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Domino
{
    public class NotesDatabase
    {
        private readonly string _folder;
        private DatabaseInfo _info;

        internal NotesDatabase(string server, string filePath)
        {
            Server = server;
            FilePath = filePath;
            _folder = DominoStore.DatabaseFolder(server, filePath);
        }

        internal bool Exists => Directory.Exists(_folder);
        internal string Folder => _folder;
        public string Server { get; }
        public string FilePath { get; }
        public bool IsOpen { get; private set; }

        public string Title => Info.Title ?? Path.GetFileNameWithoutExtension(FilePath);
        public string ReplicaID => Info.ReplicaID ?? string.Empty;

        internal DatabaseInfo Info => _info ?? (_info = DominoStore.Read<DatabaseInfo>(Path.Combine(_folder, "database.json")));

        internal void Create()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "documents"));
            DominoStore.Write(Path.Combine(_folder, "database.json"), Info);
        }

        public void Open()
        {
            if (!Exists) throw new InvalidOperationException("Database " + FilePath + " has not been opened yet");
            IsOpen = true;
        }

        /// <summary>The database's views and folders, as an array (as the COM API hands them).</summary>
        public object Views => Info.Views.Select(v => (object)new NotesView(this, v)).ToArray();

        /// <summary>The view or folder by name or alias; null when there is none.</summary>
        public NotesView GetView(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var info = Info.Views.FirstOrDefault(v => Matches(v, name));
            if (info == null && (name == "($All)" || name == "$All"))
                info = new ViewInfo { Name = name };
            return info == null ? null : new NotesView(this, info);
        }

        private static bool Matches(ViewInfo view, string name)
        {
            if (string.Equals(view.Name, name, StringComparison.OrdinalIgnoreCase)) return true;
            return (view.Aliases ?? string.Empty).Split('|').Any(a => string.Equals(a.Trim(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Copies the design (views, title) of this database to a new, empty one.</summary>
        public NotesDatabase CreateCopy(string server, string filePath, int maxSize)
        {
            var copy = new NotesDatabase(server ?? string.Empty, filePath);
            copy._info = new DatabaseInfo { Title = Info.Title, ReplicaID = Guid.NewGuid().ToString("N"), Views = Info.Views.Select(v => new ViewInfo { Name = v.Name, Aliases = v.Aliases, IsFolder = v.IsFolder, Forms = v.Forms, KeyItems = v.KeyItems, ColumnNames = v.ColumnNames, Documents = v.Documents == null ? null : new List<string>() }).ToList() };
            copy.Create();
            return copy;
        }

        public NotesDocument GetDocumentByID(string noteId)
        {
            return AllDocuments().FirstOrDefault(d => string.Equals(d.NoteID, noteId, StringComparison.OrdinalIgnoreCase));
        }

        public NotesDocument GetDocumentByUNID(string universalId)
        {
            var path = DocumentPath(universalId);
            return File.Exists(path) ? new NotesDocument(this, DominoStore.Read<DocumentInfo>(path)) : null;
        }

        internal string DocumentPath(string universalId) => Path.Combine(_folder, "documents", universalId + ".json");

        internal IEnumerable<NotesDocument> AllDocuments()
        {
            var dir = Path.Combine(_folder, "documents");
            if (!Directory.Exists(dir)) yield break;
            foreach (var file in Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var info = DominoStore.Read<DocumentInfo>(file);
                if (string.IsNullOrEmpty(info.UniversalID)) info.UniversalID = Path.GetFileNameWithoutExtension(file);
                yield return new NotesDocument(this, info);
            }
        }
    }

    public class NotesView
    {
        private readonly NotesDatabase _db;
        private readonly ViewInfo _info;

        internal NotesView(NotesDatabase db, ViewInfo info)
        {
            _db = db;
            _info = info;
        }

        public string Name => _info.Name;
        public object Aliases => (_info.Aliases ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        public bool IsFolder => _info.IsFolder;
        public bool IsPrivate => _info.IsPrivate;
        public bool IsCalendar => _info.IsCalendar;
        public bool IsCategorized => false;
        public bool IsConflict => false;
        public bool IsDefaultView => false;
        public bool IsHierarchical => false;
        public bool IsModified => false;
        public bool IsProhibitDesignRefresh => false;
        public bool AutoUpdate { get; set; } = true;
        public bool ProtectReaders => false;
        public object Readers => new object[0];
        public object LockHolders => new object[0];
        public int BackgroundColor => 1;
        public int HeaderLines => 1;
        public int RowLines => 1;
        public int SPACING => 0;
        public object ColumnNames => _info.ColumnNames.Cast<object>().ToArray();
        public int ColumnCount => _info.ColumnNames.Count;
        public NotesDatabase Parent => _db;
        public string UniversalID => _info.UniversalID ?? Guid.NewGuid().ToString("N").ToUpperInvariant();
        public string NotesURL => "notes://" + (string.IsNullOrEmpty(_db.Server) ? "local" : _db.Server) + "/" + Uri.EscapeDataString(_db.FilePath) + "!" + Uri.EscapeDataString(_info.Name);
        public string HttpURL => string.Empty;
        public string ViewInheritedName => string.Empty;
        public string SelectionFormula => _info.Documents != null ? null : _info.Forms == null || _info.Forms.Count == 0 ? "SELECT @All" : "SELECT " + string.Join(" | ", _info.Forms.Select(f => "Form = \"" + f + "\""));
        public object Created => Directory.GetCreationTime(_db.Folder);
        public object LastModified => Directory.GetLastWriteTime(_db.Folder);

        internal List<NotesDocument> Documents()
        {
            IEnumerable<NotesDocument> docs;
            if (_info.Documents != null)
                docs = _info.Documents.Select(_db.GetDocumentByUNID).Where(d => d != null);
            else if (_info.Forms != null && _info.Forms.Count > 0)
                docs = _db.AllDocuments().Where(d => _info.Forms.Contains(d.FirstText("Form"), StringComparer.OrdinalIgnoreCase));
            else
                docs = _db.AllDocuments();
            return docs.ToList();
        }

        public int EntryCount => Documents().Count;
        public int TopLevelEntryCount => Documents().Count(d => string.IsNullOrEmpty(d.Info.ParentUniversalID));

        public NotesDocument GetFirstDocument() => Documents().FirstOrDefault();

        public NotesDocument GetNextDocument(NotesDocument document)
        {
            var docs = Documents();
            var index = docs.FindIndex(d => d.UniversalID == document?.UniversalID);
            return index >= 0 && index + 1 < docs.Count ? docs[index + 1] : null;
        }

        private IEnumerable<string> KeyItems => _info.KeyItems ?? new List<string> { "FullName", "ListName", "InternetAddress", "Subject" };
        private IEnumerable<string> DateItems => _info.KeyItems ?? new List<string> { "PostedDate", "DeliveredDate", "StartDateTime", "$Created" };

        private IEnumerable<NotesDocument> ByKey(object key, bool exact)
        {
            if (key is NotesDateRange range)
                return Documents().Where(d => DateItems.Select(d.FirstDate).FirstOrDefault(x => x.HasValue) is DateTime when && range.Contains(when));
            var text = Convert.ToString(key) ?? string.Empty;
            return Documents().Where(d => KeyItems.SelectMany(d.Texts).Any(v =>
                exact ? string.Equals(v, text, StringComparison.OrdinalIgnoreCase) : v.StartsWith(text, StringComparison.OrdinalIgnoreCase)));
        }

        public NotesDocument GetDocumentByKey(object key, bool exactMatch) => ByKey(key, exactMatch).FirstOrDefault();

        public NotesViewEntryCollection GetAllEntriesByKey(object key, bool exactMatch) => new NotesViewEntryCollection(ByKey(key, exactMatch).ToList());

        public NotesViewEntryCollection AllEntries => new NotesViewEntryCollection(Documents());
    }

    public class NotesViewEntry
    {
        internal NotesViewEntry(NotesDocument document)
        {
            Document = document;
        }

        public NotesDocument Document { get; }
        public bool IsDocument => Document != null;
        public string UniversalID => Document?.UniversalID;
    }

    public class NotesViewEntryCollection
    {
        private readonly List<NotesDocument> _documents;

        internal NotesViewEntryCollection(List<NotesDocument> documents)
        {
            _documents = documents;
        }

        public int Count => _documents.Count;
        public NotesViewEntry GetFirstEntry() => GetNthEntry(1);

        public NotesViewEntry GetNextEntry(NotesViewEntry entry)
        {
            var index = _documents.FindIndex(d => d.UniversalID == entry?.UniversalID);
            return index >= 0 ? GetNthEntry(index + 2) : null;
        }

        /// <summary>One-based.</summary>
        public NotesViewEntry GetNthEntry(int n) => n >= 1 && n <= _documents.Count ? new NotesViewEntry(_documents[n - 1]) : null;
    }

    public class NotesDocumentCollection
    {
        private readonly List<NotesDocument> _documents;

        internal NotesDocumentCollection(List<NotesDocument> documents)
        {
            _documents = documents;
        }

        public int Count => _documents.Count;
        public NotesDocument GetFirstDocument() => _documents.FirstOrDefault();

        public NotesDocument GetNextDocument(NotesDocument document)
        {
            var index = _documents.FindIndex(d => d.UniversalID == document?.UniversalID);
            return index >= 0 && index + 1 < _documents.Count ? _documents[index + 1] : null;
        }
    }
}
