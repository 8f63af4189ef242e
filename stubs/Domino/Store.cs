// Stand-in for the Lotus Notes/Domino COM API: where its databases live on this machine.
// A database "server!!mail/jdoe.nsf" is the folder <StandInDataFolder>/Domino/<server or local>/mail/jdoe.nsf
// holding database.json (title, views) and documents/<UniversalID>.json (items, attachments, MIME).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using StandIns;

namespace Domino
{
    internal static class DominoStore
    {
        public static string Root => Path.Combine(StandInStore.Folder, "Domino");

        public static string DatabaseFolder(string server, string filePath)
        {
            var host = string.IsNullOrEmpty(server) ? "local" : server.Replace('/', '_').Replace('\\', '_');
            if (Path.IsPathRooted(filePath)) return filePath;
            return Path.Combine(Root, host, filePath.Replace('\\', '/'));
        }

        public static T Read<T>(string path) where T : new()
        {
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        public static void Write<T>(string path, T data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
        }
    }

    /// <summary>database.json</summary>
    internal sealed class DatabaseInfo
    {
        public string Title { get; set; }
        public string ReplicaID { get; set; }
        public List<ViewInfo> Views { get; set; } = new List<ViewInfo>();
    }

    /// <summary>One view or folder: its documents are listed by id, or chosen by form (none = all).</summary>
    internal sealed class ViewInfo
    {
        public string Name { get; set; }
        public string Aliases { get; set; }
        public bool IsFolder { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsCalendar { get; set; }
        public string UniversalID { get; set; }
        public List<string> Documents { get; set; }
        public List<string> Forms { get; set; }
        /// <summary>Items whose values are the view's lookup key (GetDocumentByKey) or date (date-range lookups).</summary>
        public List<string> KeyItems { get; set; }
        public List<string> ColumnNames { get; set; } = new List<string>();
    }

    /// <summary>documents/&lt;UniversalID&gt;.json</summary>
    internal sealed class DocumentInfo
    {
        public string UniversalID { get; set; }
        public string NoteID { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
        public bool IsEncrypted { get; set; }
        public string ParentUniversalID { get; set; }
        public List<ItemInfo> Items { get; set; } = new List<ItemInfo>();
        /// <summary>Attachment name -> file (relative to the database folder).</summary>
        public Dictionary<string, string> Attachments { get; set; } = new Dictionary<string, string>();
        /// <summary>Item name -> MIME file (.eml, relative to the database folder).</summary>
        public Dictionary<string, string> Mime { get; set; } = new Dictionary<string, string>();
    }

    internal sealed class ItemInfo
    {
        public string Name { get; set; }
        public IT_TYPE Type { get; set; } = IT_TYPE.TEXT;
        public List<object> Values { get; set; } = new List<object>();
    }
}
