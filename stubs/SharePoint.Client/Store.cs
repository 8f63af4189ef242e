// Stand-in for SharePoint CSOM: the local store that takes the place of SharePoint Online.
// A site or web is a directory under <StandInDataFolder>/SharePoint/<host>/<server-relative path>
// holding _web.json; a list is a directory of its web holding _list.json (title, id, next item
// id, item index); folders are directories and files are files. Each file's or folder's list-item
// fields are kept in <parent>/_fields/<name>.json. Names starting with '_' are the store's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using StandIns;

namespace Microsoft.SharePoint.Client
{
    internal class WebInfo
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Title { get; set; }
        public uint MaxItemsPerThrottledOperation { get; set; } = 5000;
    }

    internal class ListInfo
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Title { get; set; }
        public int BaseTemplate { get; set; } = 101;
        public int NextItemId { get; set; } = 1;
        public bool Hidden { get; set; }
        public string Description { get; set; }
        /// <summary>Item id to the server-relative url of its file or folder.</summary>
        public Dictionary<int, string> Items { get; set; } = new Dictionary<int, string>();
        public Dictionary<string, FieldInfo> Fields { get; set; } = new Dictionary<string, FieldInfo>();
    }

    internal class FieldInfo
    {
        public string InternalName { get; set; }
        public string Title { get; set; }
        public string TypeAsString { get; set; } = "Text";
        public Guid Id { get; set; } = Guid.NewGuid();
        public string SchemaXml { get; set; }
    }

    internal class ItemMeta
    {
        public int Id { get; set; }
        public Guid UniqueId { get; set; } = Guid.NewGuid();
        public Dictionary<string, object> Fields { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public bool HasUniqueRoleAssignments { get; set; }
        public List<RoleAssignmentInfo> RoleAssignments { get; set; } = new List<RoleAssignmentInfo>();
        public List<VersionInfo> Versions { get; set; } = new List<VersionInfo>();
        public string CheckedOutBy { get; set; }
    }

    internal class RoleAssignmentInfo
    {
        public int PrincipalId { get; set; }
        public string LoginName { get; set; }
        public string Title { get; set; }
        public int PrincipalType { get; set; } = 1;
        public List<string> Roles { get; set; } = new List<string>();
    }

    internal class VersionInfo
    {
        public int Id { get; set; }
        public string VersionLabel { get; set; }
        public DateTime Created { get; set; }
        public string CheckInComment { get; set; }
        public long Size { get; set; }
        public string BlobFile { get; set; }
    }

    internal class PrincipalInfoData
    {
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public int PrincipalType { get; set; } = 1;
        public List<string> Members { get; set; } = new List<string>();
    }

    internal class SiteUsersData
    {
        public int NextId { get; set; } = 10;
        public List<PrincipalInfoData> Principals { get; set; } = new List<PrincipalInfoData>();
    }

    internal static class SpStore
    {
        private static readonly object Gate = new object();
        public const string WebFile = "_web.json";
        public const string ListFile = "_list.json";
        public const string FieldsDir = "_fields";

        public static string Root => Path.Combine(StandInStore.Folder, "SharePoint");

        /// <summary>The directory of a server-relative url on a host.</summary>
        public static string Dir(string host, string serverRelativeUrl)
        {
            var parts = (serverRelativeUrl ?? "/").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString);
            return Path.Combine(new[] { Root, host.ToLowerInvariant() }.Concat(parts).ToArray());
        }

        public static T Read<T>(string path) where T : class
        {
            lock (Gate) return System.IO.File.Exists(path) ? JsonConvert.DeserializeObject<T>(System.IO.File.ReadAllText(path)) : null;
        }

        public static void Write<T>(string path, T value)
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
            }
        }

        public static string Parent(string url)
        {
            url = (url ?? "/").TrimEnd('/');
            var i = url.LastIndexOf('/');
            return i <= 0 ? "/" : url.Substring(0, i);
        }

        public static string Name(string url)
        {
            url = (url ?? "").TrimEnd('/');
            return Uri.UnescapeDataString(url.Substring(url.LastIndexOf('/') + 1));
        }

        public static string Combine(string url, string name) => (url ?? "/").TrimEnd('/') + "/" + name.Trim('/');

        public static bool IsStoreName(string name) => name.StartsWith("_", StringComparison.Ordinal);

        public static string MetaFile(string host, string url) => Path.Combine(Dir(host, Parent(url)), FieldsDir, Name(url) + ".json");

        /// <summary>The list whose root folder holds the url: the nearest directory with a list record.</summary>
        public static string ListUrlOf(string host, string url)
        {
            for (var u = url; u != null && u != "/"; u = Parent(u))
                if (System.IO.File.Exists(Path.Combine(Dir(host, u), ListFile))) return u;
            return null;
        }

        public static string WebUrlOf(string host, string url)
        {
            for (var u = url; ; u = Parent(u))
            {
                if (System.IO.File.Exists(Path.Combine(Dir(host, u), WebFile))) return u;
                if (u == "/" || string.IsNullOrEmpty(u)) return "/";
            }
        }

        /// <summary>The item record of a file or folder, created (with a list item id) when new.</summary>
        public static ItemMeta Meta(string host, string url)
        {
            lock (Gate)
            {
                var file = MetaFile(host, url);
                var meta = Read<ItemMeta>(file);
                if (meta != null) return meta;
                meta = new ItemMeta();
                var listUrl = ListUrlOf(host, url);
                if (listUrl != null && listUrl != url)
                {
                    var listFile = Path.Combine(Dir(host, listUrl), ListFile);
                    var list = Read<ListInfo>(listFile);
                    meta.Id = list.NextItemId++;
                    list.Items[meta.Id] = url;
                    Write(listFile, list);
                }
                var full = Dir(host, url);
                var time = System.IO.File.Exists(full) ? System.IO.File.GetLastWriteTimeUtc(full) : Directory.Exists(full) ? Directory.GetLastWriteTimeUtc(full) : DateTime.UtcNow;
                meta.Fields["Created"] = time;
                meta.Fields["Modified"] = time;
                meta.Fields["FileLeafRef"] = Name(url);
                meta.Fields["FileRef"] = url;
                meta.Fields["FileDirRef"] = Parent(url);
                meta.Fields["FSObjType"] = Directory.Exists(full) ? 1 : 0;
                meta.Fields["UniqueId"] = meta.UniqueId.ToString();
                Write(file, meta);
                return meta;
            }
        }

        public static void SaveMeta(string host, string url, ItemMeta meta) => Write(MetaFile(host, url), meta);

        public static IEnumerable<string> Children(string host, string url, bool folders)
        {
            var dir = Dir(host, url);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            var names = folders ? Directory.GetDirectories(dir).Select(Path.GetFileName) : Directory.GetFiles(dir).Select(Path.GetFileName);
            return names.Where(n => !IsStoreName(n)).OrderBy(n => n, StringComparer.Ordinal).Select(n => Combine(url, n));
        }

        /// <summary>The server-relative urls of the site collections of a host: every web whose
        /// parent directories hold no web record.</summary>
        public static IEnumerable<string> SiteCollections(string host)
        {
            var root = Path.Combine(Root, host.ToLowerInvariant());
            if (!Directory.Exists(root)) yield break;
            var pending = new Stack<string>();
            pending.Push("/");
            while (pending.Count > 0)
            {
                var url = pending.Pop();
                if (System.IO.File.Exists(Path.Combine(Dir(host, url), WebFile))) { yield return url; continue; }
                foreach (var child in Children(host, url, true)) pending.Push(child);
            }
        }

        public static SiteUsersData Users(string host, string webUrl)
        {
            var file = Path.Combine(Dir(host, webUrl), "_users.json");
            return Read<SiteUsersData>(file) ?? new SiteUsersData();
        }

        public static void SaveUsers(string host, string webUrl, SiteUsersData data) => Write(Path.Combine(Dir(host, webUrl), "_users.json"), data);
    }
}
