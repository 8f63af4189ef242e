// Stand-in for the Lotus Notes/Domino COM API: documents, items, attachments and MIME content,
// read from documents/<UniversalID>.json in the database folder (see Store.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Domino
{
    public class NotesDocument
    {
        private readonly NotesDatabase _db;

        internal NotesDocument(NotesDatabase db, DocumentInfo info)
        {
            _db = db;
            Info = info;
        }

        internal DocumentInfo Info { get; }
        public NotesDatabase ParentDatabase => _db;
        public string UniversalID => Info.UniversalID;
        public string NoteID => string.IsNullOrEmpty(Info.NoteID) ? Math.Abs(Info.UniversalID.GetHashCode()).ToString("X") : Info.NoteID;
        public object Created => Info.Created;
        public object LastModified => Info.LastModified;
        public bool IsEncrypted => Info.IsEncrypted;
        public bool IsDeleted { get; private set; }
        public bool HasEmbedded => Info.Attachments.Count > 0;

        /// <summary>Size in bytes: the items' text plus attachments and MIME content.</summary>
        public int Size
        {
            get
            {
                long size = Info.Items.Sum(i => i.Values.Sum(v => (long)Encoding.UTF8.GetByteCount(Convert.ToString(v, CultureInfo.InvariantCulture) ?? string.Empty)));
                foreach (var file in Info.Attachments.Values.Concat(Info.Mime.Values))
                {
                    var path = Path.Combine(_db.Folder, file);
                    if (File.Exists(path)) size += new FileInfo(path).Length;
                }
                return (int)Math.Min(size, int.MaxValue);
            }
        }

        /// <summary>The item's values as an array (empty when the document has no such item).</summary>
        public object GetItemValue(string itemName)
        {
            var item = FindItem(itemName);
            return item == null ? new object[0] : item.Values.Select(Normalize).ToArray();
        }

        public bool HasItem(string itemName) => FindItem(itemName) != null;

        public NotesItem GetFirstItem(string itemName)
        {
            var item = FindItem(itemName);
            return item == null ? null : new NotesItem(item);
        }

        public object Items => Info.Items.Select(i => (object)new NotesItem(i))
            .Concat(Info.Attachments.Keys.Select(a => (object)new NotesItem(new ItemInfo { Name = "$FILE", Type = IT_TYPE.ATTACHMENT, Values = new List<object> { a } })))
            .ToArray();

        public NotesEmbeddedObject GetAttachment(string fileName)
        {
            return Info.Attachments.TryGetValue(fileName, out var file) ? new NotesEmbeddedObject(fileName, Path.Combine(_db.Folder, file)) : null;
        }

        /// <summary>The MIME content stored for the item, or null when the item is not MIME.</summary>
        public NotesMIMEEntity GetMIMEEntity(string itemName)
        {
            var key = Info.Mime.Keys.FirstOrDefault(k => string.Equals(k, itemName ?? "Body", StringComparison.OrdinalIgnoreCase));
            if (key == null) return null;
            var path = Path.Combine(_db.Folder, Info.Mime[key]);
            return File.Exists(path) ? NotesMIMEEntity.Parse(File.ReadAllBytes(path)) : null;
        }

        /// <summary>Documents whose parent is this one (responses, e.g. meeting replies).</summary>
        public NotesDocumentCollection Responses => new NotesDocumentCollection(_db.AllDocuments().Where(d => d.Info.ParentUniversalID == UniversalID).ToList());

        public NotesDocument CopyToDatabase(NotesDatabase target)
        {
            var copy = new DocumentInfo
            {
                UniversalID = Guid.NewGuid().ToString("N").ToUpperInvariant(),
                Created = Info.Created, LastModified = DateTime.Now, IsEncrypted = Info.IsEncrypted,
                Items = Info.Items.Select(i => new ItemInfo { Name = i.Name, Type = i.Type, Values = i.Values.ToList() }).ToList(),
            };
            foreach (var pair in Info.Attachments) copy.Attachments[pair.Key] = CopyFile(pair.Value, target, copy.UniversalID);
            foreach (var pair in Info.Mime) copy.Mime[pair.Key] = CopyFile(pair.Value, target, copy.UniversalID);
            DominoStore.Write(target.DocumentPath(copy.UniversalID), copy);
            return new NotesDocument(target, copy);
        }

        private string CopyFile(string relative, NotesDatabase target, string unid)
        {
            var name = Path.Combine("files", unid, Path.GetFileName(relative));
            Directory.CreateDirectory(Path.Combine(target.Folder, "files", unid));
            File.Copy(Path.Combine(_db.Folder, relative), Path.Combine(target.Folder, name), true);
            return name;
        }

        public bool RemovePermanently(bool force)
        {
            var path = _db.DocumentPath(UniversalID);
            if (File.Exists(path)) File.Delete(path);
            IsDeleted = true;
            return true;
        }

        private ItemInfo FindItem(string name) => Info.Items.FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>JSON numbers come back as long/double and dates as DateTime; Notes hands numbers as double.</summary>
        private static object Normalize(object value)
        {
            switch (value)
            {
                case long l: return (double)l;
                case int i: return (double)i;
                default: return value;
            }
        }

        internal string FirstText(string itemName) => Texts(itemName).FirstOrDefault() ?? string.Empty;

        internal IEnumerable<string> Texts(string itemName) => (FindItem(itemName)?.Values ?? new List<object>()).Select(v => Convert.ToString(v, CultureInfo.InvariantCulture));

        internal DateTime? FirstDate(string itemName)
        {
            if (itemName == "$Created") return Info.Created;
            var value = FindItem(itemName)?.Values.FirstOrDefault();
            if (value is DateTime d) return d;
            return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed) ? parsed : (DateTime?)null;
        }
    }

    public class NotesItem
    {
        private readonly ItemInfo _info;

        internal NotesItem(ItemInfo info)
        {
            _info = info;
        }

        public string Name => _info.Name;
        public IT_TYPE type => _info.Type;
        public object Values => _info.Values.Count == 1 && _info.Values[0] is string s && _info.Type == IT_TYPE.RICHTEXT ? (object)s : _info.Values.ToArray();
        public string Text => string.Join(";", _info.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
    }

    public class NotesEmbeddedObject
    {
        private readonly string _path;

        internal NotesEmbeddedObject(string name, string path)
        {
            Name = name;
            _path = path;
        }

        public string Name { get; }
        public string Source => Name;
        public int FileSize => File.Exists(_path) ? (int)new FileInfo(_path).Length : 0;

        public void ExtractFile(string path)
        {
            File.Copy(_path, path, true);
        }
    }
}
