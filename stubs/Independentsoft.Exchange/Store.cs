// Stand-in for Independentsoft.Exchange (EWS client): the local store that takes the place of the
// Exchange server. Layout under <StandInDataFolder>/Exchange:
//   mailboxes/<smtp>/<folder path>/_folder.json      a folder (directory per folder)
//   mailboxes/<smtp>/<folder path>/_items/<id>.json   an item; <id>.att/<n>.json its attachments
//   mailboxes/<smtp>/<folder path>/_config/<name>.json user configurations of the folder
//   mailboxes/<smtp>/_settings/*.json                 out-of-office, delegates, rules
//   public/...                                         public folders, same layout
//   rooms.json { "list@x": ["room@x"] }, autodiscover.json { "user@x": { "Password": "", "Settings": {} } }
//   (a "Password" there is also the one EWS calls signed in as that user must give, else HTTP 401)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using StandIns;

namespace Independentsoft.Exchange
{
    internal static class Store
    {
        internal const string FolderFile = "_folder.json";
        internal const string ItemsDir = "_items";
        internal const string ConfigDir = "_config";
        internal const string SettingsDir = "_settings";

        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
        };

        private static readonly object Gate = new object();

        public static string Root => Path.Combine(StandInStore.Folder, "Exchange");

        public static string Full(string relative) => Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar));

        public static string Relative(string full) => full.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');

        /// <summary>A folder or mailbox name made safe as one path segment.</summary>
        public static string Segment(string name)
        {
            if (string.IsNullOrEmpty(name)) return "_";
            var sb = new StringBuilder();
            foreach (var c in name)
            {
                if (c == '%' || c == '/' || c == '\\' || c < 32 || Path.GetInvalidFileNameChars().Contains(c) || (sb.Length == 0 && c == '_'))
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else sb.Append(c);
            }
            var s = sb.ToString();
            return s == "." || s == ".." ? s.Replace(".", "%2E") : s;
        }

        public static T Read<T>(string path) where T : class
        {
            lock (Gate)
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Json) : null;
        }

        public static void Write<T>(string path, T value)
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonConvert.SerializeObject(value, typeof(T), Json));
                if (File.Exists(path)) File.Delete(path);
                File.Move(tmp, path);
            }
        }

        public static T Copy<T>(T value) where T : class
            => value == null ? null : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, typeof(T), Json), Json);

        public static string MailboxDir(string smtp) => "mailboxes/" + Segment((smtp ?? "default").Trim().ToLowerInvariant());

        private static readonly Dictionary<StandardFolder, (string Path, string Name, string Class)> Standard = new Dictionary<StandardFolder, (string, string, string)>
        {
            { StandardFolder.Root, ("", "Root", null) },
            { StandardFolder.MailboxRoot, ("", "Root", null) },
            { StandardFolder.MsgFolderRoot, ("Top of Information Store", "Top of Information Store", "IPF.Note") },
            { StandardFolder.MessageFolderRoot, ("Top of Information Store", "Top of Information Store", "IPF.Note") },
            { StandardFolder.Inbox, ("Top of Information Store/Inbox", "Inbox", "IPF.Note") },
            { StandardFolder.Outbox, ("Top of Information Store/Outbox", "Outbox", "IPF.Note") },
            { StandardFolder.SentItems, ("Top of Information Store/Sent Items", "Sent Items", "IPF.Note") },
            { StandardFolder.DeletedItems, ("Top of Information Store/Deleted Items", "Deleted Items", "IPF.Note") },
            { StandardFolder.Drafts, ("Top of Information Store/Drafts", "Drafts", "IPF.Note") },
            { StandardFolder.JunkEmail, ("Top of Information Store/Junk Email", "Junk Email", "IPF.Note") },
            { StandardFolder.Calendar, ("Top of Information Store/Calendar", "Calendar", "IPF.Appointment") },
            { StandardFolder.Contacts, ("Top of Information Store/Contacts", "Contacts", "IPF.Contact") },
            { StandardFolder.Tasks, ("Top of Information Store/Tasks", "Tasks", "IPF.Task") },
            { StandardFolder.Notes, ("Top of Information Store/Notes", "Notes", "IPF.StickyNote") },
            { StandardFolder.Journal, ("Top of Information Store/Journal", "Journal", "IPF.Journal") },
            { StandardFolder.RecoverableItemsRoot, ("Recoverable Items", "Recoverable Items", null) },
            { StandardFolder.RecoverableItemsDeletions, ("Recoverable Items/Deletions", "Deletions", null) },
            { StandardFolder.Archive, ("Archive", "Archive", null) },
            { StandardFolder.ArchiveMsgFolderRoot, ("Archive/Top of Information Store", "Top of Information Store", "IPF.Note") },
            { StandardFolder.ArchiveMessageFolderRoot, ("Archive/Top of Information Store", "Top of Information Store", "IPF.Note") },
            { StandardFolder.ArchiveRecoverableItemsRoot, ("Archive/Recoverable Items", "Recoverable Items", null) },
        };

        /// <summary>The store path of a standard folder, created with its defaults when new.</summary>
        public static string StandardFolderPath(StandardFolder folder, string mailbox)
        {
            if (folder == StandardFolder.PublicFoldersRoot)
                return EnsureFolder("public", new Folder("Public Folders", "IPF.Note"));
            var s = Standard[folder];
            var baseDir = MailboxDir(mailbox);
            // Parents first, so that each level has its folder record.
            EnsureFolder(baseDir, new Folder("Root"));
            var parts = s.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var current = baseDir;
            for (int i = 0; i < parts.Length; i++)
            {
                current += "/" + Segment(parts[i]);
                var last = i == parts.Length - 1;
                Folder record = last && folder == StandardFolder.Calendar ? new CalendarFolder(s.Name) : new Folder(last ? s.Name : parts[i], last ? s.Class : "IPF.Note");
                EnsureFolder(current, record);
            }
            return current;
        }

        public static string EnsureFolder(string relative, Folder record)
        {
            var file = Path.Combine(Full(relative), FolderFile);
            if (!File.Exists(file))
            {
                record.FolderId = null;
                Write<Folder>(file, record);
            }
            return relative;
        }

        public static bool FolderExists(string relative) => File.Exists(Path.Combine(Full(relative), FolderFile));

        public static Folder LoadFolder(string relative)
        {
            var folder = Read<Folder>(Path.Combine(Full(relative), FolderFile));
            if (folder == null) throw new ServiceRequestException("The specified folder could not be found in the store.", "ErrorFolderNotFound");
            folder.FolderId = new FolderId(IdCodec.Encode(relative));
            var parent = relative.Contains("/") ? relative.Substring(0, relative.LastIndexOf('/')) : null;
            if (parent != null && FolderExists(parent)) folder.ParentFolderId = new FolderId(IdCodec.Encode(parent));
            folder.ChildFolderCount = ChildFolders(relative).Count();
            folder.TotalCount = ItemFiles(relative).Count();
            return folder;
        }

        public static void SaveFolder(string relative, Folder folder)
        {
            var copy = Store.Copy(folder);
            copy.FolderId = null; copy.ParentFolderId = null;
            Write<Folder>(Path.Combine(Full(relative), FolderFile), copy);
        }

        public static IEnumerable<string> ChildFolders(string relative)
        {
            var dir = Full(relative);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.GetDirectories(dir)
                .Where(d => File.Exists(Path.Combine(d, FolderFile)))
                .OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => relative + "/" + Path.GetFileName(d));
        }

        public static IEnumerable<string> ItemFiles(string relative)
        {
            var dir = Path.Combine(Full(relative), ItemsDir);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal).Select(Relative);
        }

        public static string NewItemPath(string folderRelative)
            => folderRelative + "/" + ItemsDir + "/" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".json";

        public static Item LoadItem(string relative)
        {
            var item = Read<Item>(Full(relative));
            if (item == null) throw new ServiceRequestException("The specified object was not found in the store.", "ErrorItemNotFound");
            item.ItemId = new ItemId(IdCodec.Encode(relative), File.GetLastWriteTimeUtc(Full(relative)).Ticks.ToString());
            var folder = relative.Substring(0, relative.IndexOf("/" + ItemsDir + "/", StringComparison.Ordinal));
            item.ParentFolderId = new FolderId(IdCodec.Encode(folder));
            item.Attachments = LoadAttachments(relative).Select(a => Info(a)).ToList();
            return item;
        }

        public static void SaveItem(string relative, Item item)
        {
            var copy = Store.Copy(item);
            copy.ItemId = null; copy.ParentFolderId = null;
            copy.Attachments = new List<AttachmentInfo>();
            if (copy.LastModifiedTime == default(DateTime)) copy.LastModifiedTime = DateTime.UtcNow;
            Write<Item>(Full(relative), copy);
        }

        public static string AttachmentDir(string itemRelative) => itemRelative.Substring(0, itemRelative.Length - ".json".Length) + ".att";

        public static List<Attachment> LoadAttachments(string itemRelative)
        {
            var dir = Full(AttachmentDir(itemRelative));
            if (!Directory.Exists(dir)) return new List<Attachment>();
            return Directory.GetFiles(dir, "*.json").OrderBy(f => f, StringComparer.Ordinal).Select(f =>
            {
                var a = Read<Attachment>(f);
                a.Id = IdCodec.Encode(Relative(f));
                return a;
            }).ToList();
        }

        public static AttachmentId AddAttachment(string itemRelative, Attachment attachment)
        {
            var dir = AttachmentDir(itemRelative);
            var n = Directory.Exists(Full(dir)) ? Directory.GetFiles(Full(dir), "*.json").Length : 0;
            var rel = dir + "/" + n.ToString("D4") + ".json";
            var copy = Store.Copy(attachment);
            if (copy.Size == 0 && copy is FileAttachment fa && fa.Content != null) copy.Size = fa.Content.Length;
            copy.LastModifiedTime = DateTime.UtcNow;
            copy.Id = null;
            Write<Attachment>(Full(rel), copy);
            return new AttachmentId(IdCodec.Encode(rel)) { RootItemId = IdCodec.Encode(itemRelative) };
        }

        public static AttachmentInfo Info(Attachment a) => new AttachmentInfo
        {
            Id = a.Id, Name = a.Name, ContentType = a.ContentType, ContentId = a.ContentId, Size = a.Size,
            IsInline = a.IsInline, IsItem = a is ItemAttachment, LastModifiedTime = a.LastModifiedTime
        };
    }
}
