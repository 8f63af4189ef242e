// Stand-in for the Google API service clients: the REST calls that the served Google.Apis request classes
// send are answered on this machine from a folder (LocalStandInSettings.Root). Collections are folders,
// resources are <id>.json files, media is <id>.media beside them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Google.Apis.LocalStandIn
{
    /// <summary>Where the stand-in keeps the Google data: env GOOGLE_STANDIN_ROOT, app setting GoogleStandInRoot, else LocalAppData.</summary>
    public static class LocalStandInSettings
    {
        public const string Host = "https://google.standin.local/";
        private static string root;

        public static string Root
        {
            get
            {
                if (root != null) return root;
                string r = Environment.GetEnvironmentVariable("GOOGLE_STANDIN_ROOT");
                if (string.IsNullOrEmpty(r))
                {
                    try { r = System.Configuration.ConfigurationManager.AppSettings["GoogleStandInRoot"]; } catch { r = null; }
                }
                if (string.IsNullOrEmpty(r))
                    r = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "google-standin");
                Directory.CreateDirectory(r);
                return root = r;
            }
            set { root = value; }
        }
    }

    /// <summary>The folder store behind every stand-in service.</summary>
    public sealed class LocalGoogleHandler : HttpMessageHandler
    {
        private static readonly object Sync = new object();
        private static readonly ConcurrentDictionary<string, UploadSession> Sessions = new ConcurrentDictionary<string, UploadSession>();

        /// <summary>Collection name -> property of the list response that holds the items.</summary>
        private static readonly Dictionary<string, string> ListProperty = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            {"messages","messages"},{"labels","labels"},{"threads","threads"},{"drafts","drafts"},{"history","history"},
            {"sendAs","sendAs"},{"filters","filter"},{"forwardingAddresses","forwardingAddresses"},{"delegates","delegates"},
            {"files","items"},{"permissions","items"},{"comments","items"},{"replies","items"},{"parents","items"},
            {"children","items"},{"revisions","items"},{"properties","items"},{"drives","items"},{"teamdrives","items"},
            {"events","items"},{"calendarList","items"},{"acl","items"},{"lists","items"},{"tasks","items"},
            {"calendars","items"},{"users","users"},{"groups","groups"},{"members","members"},{"aliases","aliases"},
            {"domains","domains"},{"matters","matters"},{"exports","exports"},{"holds","holds"},{"connections","connections"},
            {"people","people"},{"contactGroups","contactGroups"},{"otherContacts","otherContacts"},{"spaces","spaces"},
            {"reactions","reactions"},{"licenseAssignments","items"},{"responses","responses"},{"forms","forms"},
            {"resources","items"},{"attachments","attachments"}
        };

        private static readonly Dictionary<string, string> DefaultSettings = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            {"pop", "{\"accessWindow\":\"disabled\",\"disposition\":\"leaveInInbox\"}"},
            {"imap", "{\"enabled\":true,\"autoExpunge\":true,\"expungeBehavior\":\"archive\",\"maxFolderSize\":0}"},
            {"vacation", "{\"enableAutoReply\":false}"},
            {"autoForwarding", "{\"enabled\":false}"},
            {"language", "{\"displayLanguage\":\"en\"}"},
        };

        private readonly string actingUser;

        public LocalGoogleHandler(string actingUser)
        {
            this.actingUser = string.IsNullOrEmpty(actingUser) ? "me" : actingUser.ToLowerInvariant();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            byte[] body = request.Content == null ? new byte[0] : await request.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            string contentType = request.Content?.Headers.ContentType?.ToString();
            var headers = request.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value), StringComparer.OrdinalIgnoreCase);
            if (request.Content != null)
                foreach (var h in request.Content.Headers) headers[h.Key] = string.Join(",", h.Value);
            var response = KnownAccount(actingUser)
                ? Dispatch(request.Method.Method, request.RequestUri, headers, body, contentType)
                : Error(HttpStatusCode.Unauthorized, "Invalid email or User ID: " + actingUser);
            response.RequestMessage = request;
            return response;
        }

        /// <summary>
        /// Sign-in for a user of a domain whose accounts the directory keeps (admin/users) needs that account,
        /// as a delegated sign-in for an unknown address fails on Google; other callers (the service account
        /// itself, domains with no accounts here) are let through.
        /// </summary>
        private static bool KnownAccount(string user)
        {
            int at = user.IndexOf('@');
            string users = Path.Combine(LocalStandInSettings.Root, "admin", "users");
            if (at < 0 || !Directory.Exists(users)) return true;
            var domain = Directory.GetFiles(users, "*@" + Route.Safe(user.Substring(at + 1)) + ".json");
            return domain.Length == 0 || File.Exists(Path.Combine(users, Route.Safe(user) + ".json"));
        }

        private HttpResponseMessage Dispatch(string method, Uri uri, IDictionary<string, string> headers, byte[] body, string contentType)
        {
            try
            {
                var query = ParseQuery(uri.Query);
                string path = Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
                lock (Sync)
                {
                    if (path.StartsWith("upload/session/", StringComparison.Ordinal))
                        return ContinueUpload(path.Substring("upload/session/".Length), headers, body);
                    if (method == "POST" && contentType != null && contentType.StartsWith("multipart/mixed", StringComparison.OrdinalIgnoreCase))
                        return Batch(body, contentType);
                    bool upload = path.StartsWith("upload/", StringComparison.Ordinal);
                    if (upload) path = path.Substring("upload/".Length);
                    var route = Route.Parse(path, actingUser);
                    if (upload)
                        return StartUpload(method, route, query, body, contentType);
                    return Execute(method, route, query, body);
                }
            }
            catch (StandInError e)
            {
                return Error(e.Status, e.Message);
            }
        }

        // ---------------------------------------------------------------- REST over folders
        private HttpResponseMessage Execute(string method, Route route, Dictionary<string, string> query, byte[] body)
        {
            JObject input = ParseBody(body);
            // contactGroups.create/update send the group inside a request object.
            if (route.Collection == "contactGroups" && input["contactGroup"] is JObject group) input = group;
            if (route.Verb != null)
                return Verb(method, route, query, input, body);
            switch (method)
            {
                case "GET":
                    if (route.Service == "drive" && route.Collection == "about") return Json(About(route));
                    if (route.Id == null) return Json(List(route, query));
                    if (query.TryGetValue("alt", out var alt) && alt.Split(',').Contains("media")) return Media(route);
                    return Json(Load(route));
                case "POST":
                    if (route.Id == null) return Json(Insert(route, input, null));
                    return Json(Update(route, input, true));
                case "PUT":
                    if (route.Id == null) return Json(Insert(route, input, null));
                    return Json(Update(route, input, false));
                case "PATCH":
                    return Json(Update(route, input, true));
                case "DELETE":
                    if (route.Id == null) { Directory.Delete(route.Folder, true); return Empty(); }
                    Delete(route);
                    return Empty();
            }
            throw new StandInError(HttpStatusCode.MethodNotAllowed, method + " is not served");
        }

        private JObject List(Route route, Dictionary<string, string> query)
        {
            var items = Directory.Exists(route.Folder)
                ? Directory.GetFiles(route.Folder, "*.json").OrderBy(f => File.GetCreationTimeUtc(f)).ThenBy(f => f, StringComparer.Ordinal)
                    .Select(f => JObject.Parse(File.ReadAllText(f))).ToList()
                : new List<JObject>();
            items = Filter(route, items, query);
            int offset = 0;
            if (query.TryGetValue("pageToken", out var token)) int.TryParse(token, out offset);
            int size = int.MaxValue;
            foreach (var key in new[] { "maxResults", "pageSize", "maxResultsPerPage" })
                if (query.TryGetValue(key, out var s) && int.TryParse(s, out var n) && n > 0) size = n;
            var page = items.Skip(offset).Take(size).ToList();
            var result = new JObject { [ListName(route.Collection)] = new JArray(page) };
            if (offset + page.Count < items.Count) result["nextPageToken"] = (offset + page.Count).ToString();
            result["resultSizeEstimate"] = items.Count;
            result["totalSize"] = items.Count;
            return result;
        }

        /// <summary>The few list filters that callers send: labelIds, q with a title/name, parents, owners, showDeleted, trashed.</summary>
        private static List<JObject> Filter(Route route, List<JObject> items, Dictionary<string, string> query)
        {
            if (query.TryGetValue("labelIds", out var labels))
                items = items.Where(i => i["labelIds"] is JArray a && a.Any(l => labels.Split(',').Contains((string)l))).ToList();
            if (query.TryGetValue("q", out var q) && route.Collection == "files")
            {
                if (q.Contains("trashed = false") || q.Contains("trashed=false"))
                    items = items.Where(i => !(bool?)i.SelectToken("labels.trashed") ?? true).ToList();
                var m = System.Text.RegularExpressions.Regex.Match(q, @"'([^']+)'\s+in\s+parents");
                string parent = m.Groups[1].Value == "root" ? "root_" + route.User : m.Groups[1].Value;
                if (m.Success)
                    items = items.Where(i => i["parents"] is JArray p && p.Any(x => (string)x["id"] == parent)).ToList();
                foreach (System.Text.RegularExpressions.Match o in System.Text.RegularExpressions.Regex.Matches(q, @"'([^']+)'\s+(not\s+)?in\s+owners"))
                {
                    bool owned(JObject i) => i["owners"] is JArray a && a.Any(x => string.Equals((string)x["emailAddress"], o.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                    items = items.Where(i => owned(i) != o.Groups[2].Success).ToList();
                }
                var t = System.Text.RegularExpressions.Regex.Match(q, @"title\s*=\s*'((?:[^'\\]|\\.)*)'");
                if (t.Success)
                    items = items.Where(i => (string)i["title"] == t.Groups[1].Value.Replace("\\'", "'")).ToList();
            }
            if (route.Service == "drive" && route.Collection == "files")
            {
                // A drive's root folder is not an item of files.list; a user sees the files of My Drive that are
                // theirs or shared with them (shared drive items are listed by drive).
                items = items.Where(i => !(((string)i["id"] ?? string.Empty).StartsWith("root_", StringComparison.Ordinal)
                    || ((string)i["id"] ?? string.Empty).StartsWith("appdata_", StringComparison.Ordinal))).ToList();
                if (route.User.Contains("@"))
                    items = items.Where(i => i["driveId"] != null || i["teamDriveId"] != null || CanSee(route, i)).ToList();
            }
            if (query.TryGetValue("showDeleted", out var sd) && sd == "false")
                items = items.Where(i => (string)i["status"] != "cancelled").ToList();
            return items;
        }

        /// <summary>Whether the acting user owns a Drive file or holds a permission on it (for the user, the domain or anyone).</summary>
        private static bool CanSee(Route route, JObject item)
        {
            string user = route.User;
            if (item["owners"] is JArray owners && owners.Any(o => string.Equals((string)o["emailAddress"], user, StringComparison.OrdinalIgnoreCase)))
                return true;
            string permissions = Path.Combine(route.Folder, Route.Safe((string)item["id"] ?? string.Empty), "permissions");
            if (!Directory.Exists(permissions)) return false;
            string domain = user.Substring(user.IndexOf('@') + 1);
            return Directory.GetFiles(permissions, "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).Any(p =>
                (string)p["type"] == "anyone"
                || string.Equals((string)p["emailAddress"] ?? (string)p["value"], user, StringComparison.OrdinalIgnoreCase)
                || (string)p["type"] == "domain" && string.Equals((string)p["domain"] ?? (string)p["value"], domain, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Drive's about: the acting user's account (root folder, permission id) and their domain's sharing
        /// policy, which the domain's admin sets in about/{domain}.json (as on Google Workspace, sharing
        /// outside the domain is allowed with a warning until then).
        /// </summary>
        private static JObject About(Route route)
        {
            string setting = Path.Combine(route.Folder, Route.Safe(route.User.Substring(route.User.IndexOf('@') + 1)) + ".json");
            var about = new JObject
            {
                ["kind"] = "drive#about",
                ["name"] = route.User,
                ["rootFolderId"] = "root_" + route.User,
                ["permissionId"] = PermissionId(route.User),
                ["user"] = new JObject { ["emailAddress"] = route.User, ["permissionId"] = PermissionId(route.User), ["isAuthenticatedUser"] = true },
                ["domainSharingPolicy"] = "allowedWithWarning",
            };
            if (File.Exists(setting)) about.Merge(JObject.Parse(File.ReadAllText(setting)));
            return about;
        }

        private static string ListName(string collection)
            => ListProperty.TryGetValue(collection, out var name) ? name : "items";

        private static JObject Load(Route route)
        {
            if (!File.Exists(route.File) && route.Service == "drive" && route.Collection == "files" && route.Id != null
                && (route.Id.StartsWith("root_", StringComparison.Ordinal) || route.Id.StartsWith("appdata_", StringComparison.Ordinal)))
            {
                // Each user's My Drive root (and app data folder) exists from the start.
                var folder = new JObject
                {
                    ["id"] = route.Id,
                    ["title"] = route.Id.StartsWith("root_", StringComparison.Ordinal) ? "My Drive" : "Application Data",
                    ["mimeType"] = "application/vnd.google-apps.folder",
                    ["parents"] = new JArray(),
                    ["labels"] = new JObject { ["trashed"] = false },
                    ["owners"] = new JArray(new JObject { ["emailAddress"] = route.User }),
                };
                Directory.CreateDirectory(route.Folder);
                File.WriteAllText(route.File, folder.ToString(Formatting.Indented));
            }
            // Settings a user has not changed read as Gmail's defaults; each user's default task list exists from the start.
            if (!File.Exists(route.File) && route.Service == "gmail" && route.Collection == "settings" && DefaultSettings.TryGetValue(route.Id, out var setting))
                return JObject.Parse(setting);
            if (!File.Exists(route.File) && route.Service == "tasks" && route.Collection == "lists" && route.Id == "@default")
            {
                Directory.CreateDirectory(route.Folder);
                File.WriteAllText(route.File, new JObject { ["id"] = route.Id, ["title"] = "My Tasks", ["kind"] = "tasks#taskList" }.ToString(Formatting.Indented));
            }
            if (!File.Exists(route.File)) throw new StandInError(HttpStatusCode.NotFound, "Not Found: " + route.Collection + "/" + route.Id);
            return JObject.Parse(File.ReadAllText(route.File));
        }

        private JObject Insert(Route route, JObject input, byte[] media)
        {
            string id = (string)input["id"];
            if (string.IsNullOrEmpty(id)) id = NewId(route, input);
            var item = (JObject)input.DeepClone();
            Stamp(route.WithId(id), item, true);
            Directory.CreateDirectory(route.Folder);
            var target = route.WithId(id);
            File.WriteAllText(target.File, item.ToString(Formatting.Indented));
            if (media != null) WriteMedia(target, item, media);
            return item;
        }

        private JObject Update(Route route, JObject input, bool merge)
        {
            JObject item;
            if (merge)
            {
                item = Load(route);
                item.Merge(input, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
            }
            else
            {
                Load(route); // not found unless it exists or is a Gmail setting read as its default
                item = (JObject)input.DeepClone();
            }
            Stamp(route, item, false);
            Directory.CreateDirectory(route.Folder);
            File.WriteAllText(route.File, item.ToString(Formatting.Indented));
            return item;
        }

        private static void Delete(Route route)
        {
            if (!File.Exists(route.File)) throw new StandInError(HttpStatusCode.NotFound, "Not Found: " + route.Id);
            File.Delete(route.File);
            if (File.Exists(route.MediaFile)) File.Delete(route.MediaFile);
            var sub = Path.Combine(route.Folder, Route.Safe(route.Id));
            if (Directory.Exists(sub)) Directory.Delete(sub, true);
        }

        private static string NewId(Route route, JObject input)
        {
            if (route.Collection == "permissions" && input["value"] != null) return PermissionId((string)input["value"]);
            if (route.Collection == "members" && input["email"] != null) return ((string)input["email"]).ToLowerInvariant();
            if (route.Collection == "users" && input["primaryEmail"] != null) return ((string)input["primaryEmail"]).ToLowerInvariant();
            if (route.Collection == "groups" && input["email"] != null) return ((string)input["email"]).ToLowerInvariant();
            if (route.Collection == "aliases" && input["alias"] != null) return ((string)input["alias"]).ToLowerInvariant();
            if (route.Collection == "sendAs" && input["sendAsEmail"] != null) return ((string)input["sendAsEmail"]).ToLowerInvariant();
            if (route.Collection == "forwardingAddresses" && input["forwardingEmail"] != null) return ((string)input["forwardingEmail"]).ToLowerInvariant();
            if (route.Collection == "delegates" && input["delegateEmail"] != null) return ((string)input["delegateEmail"]).ToLowerInvariant();
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        /// <summary>A stable permission id for an address, the same for every call (permissions.getIdForEmail).</summary>
        public static string PermissionId(string email)
        {
            using (var sha = System.Security.Cryptography.SHA1.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes((email ?? string.Empty).ToLowerInvariant()));
                return BitConverter.ToString(hash, 0, 10).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>Fills the fields the server owns: id, resource names, times, etag.</summary>
        private void Stamp(Route route, JObject item, bool created)
        {
            string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            item["id"] = item["id"] ?? route.Id;
            if (route.ResourceNamed) item["name"] = item["name"] ?? (route.Collection + "/" + route.Id);
            if (route.Collection == "people" || route.Collection == "contactGroups" || route.Collection == "otherContacts")
                item["resourceName"] = item["resourceName"] ?? (route.Collection + "/" + route.Id);
            // A user's contact names its source (type CONTACT and its id); a group made by a user is a user group.
            if (route.Collection == "people" && item["metadata"] == null)
                item["metadata"] = new JObject { ["sources"] = new JArray(new JObject { ["type"] = "CONTACT", ["id"] = route.Id }) };
            if (route.Collection == "contactGroups")
                item["groupType"] = item["groupType"] ?? "USER_CONTACT_GROUP";
            if (created)
            {
                if (route.Collection == "files")
                {
                    item["createdDate"] = item["createdDate"] ?? now;
                    item["labels"] = item["labels"] ?? new JObject { ["trashed"] = false };
                    item["owners"] = item["owners"] ?? new JArray(new JObject { ["emailAddress"] = route.User });
                    // A file inserted without parents goes into the user's My Drive, as on Drive.
                    if (!(item["parents"] is JArray p) || p.Count == 0) item["parents"] = new JArray(new JObject { ["id"] = "root_" + route.User, ["isRoot"] = true });
                }
                // Every Workspace account belongs to its domain's customer.
                if (route.Collection == "users" && route.Service == "admin" && item["primaryEmail"] != null)
                    item["customerId"] = item["customerId"] ?? "C" + PermissionId(((string)item["primaryEmail"]).Split('@').Last()).Substring(0, 8);
                if (route.Collection == "messages" && route.Service == "gmail")
                    item["internalDate"] = item["internalDate"] ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                item["created"] = item["created"] ?? now;
                item["createTime"] = item["createTime"] ?? now;
            }
            item["modifiedDate"] = now;
            item["updated"] = now;
            item["updateTime"] = now;
            item["etag"] = "\"" + Guid.NewGuid().ToString("N") + "\"";
        }

        private static void WriteMedia(Route route, JObject item, byte[] media)
        {
            File.WriteAllBytes(route.MediaFile, media);
            item["fileSize"] = media.LongLength.ToString();
            item["size"] = media.LongLength.ToString();
            using (var md5 = System.Security.Cryptography.MD5.Create())
                item["md5Checksum"] = BitConverter.ToString(md5.ComputeHash(media)).Replace("-", string.Empty).ToLowerInvariant();
            File.WriteAllText(route.File, item.ToString(Formatting.Indented));
        }

        private static HttpResponseMessage Media(Route route)
        {
            if (!File.Exists(route.MediaFile))
            {
                var item = Load(route);
                string raw = (string)item["raw"];
                if (raw == null) throw new StandInError(HttpStatusCode.NotFound, "No content: " + route.Id);
                return Bytes(Base64Url(raw), "message/rfc822");
            }
            return Bytes(File.ReadAllBytes(route.MediaFile), "application/octet-stream");
        }

        // ---------------------------------------------------------------- verbs (files/{id}/copy, matters/{id}:close ...)
        private HttpResponseMessage Verb(string method, Route route, Dictionary<string, string> query, JObject input, byte[] body)
        {
            switch (route.Verb)
            {
                case "trash":
                case "untrash":
                {
                    var item = Load(route);
                    item["labels"] = item["labels"] ?? new JObject();
                    item["labels"]["trashed"] = route.Verb == "trash";
                    item["trashed"] = route.Verb == "trash";
                    File.WriteAllText(route.File, item.ToString(Formatting.Indented));
                    return Json(item);
                }
                case "touch":
                    return Json(Update(route, new JObject(), true));
                case "copy":
                {
                    var source = Load(route);
                    source.Merge(input);
                    source.Remove("id");
                    byte[] media = File.Exists(route.MediaFile) ? File.ReadAllBytes(route.MediaFile) : null;
                    return Json(Insert(route.WithId(null), source, media));
                }
                case "send":
                case "import":
                {
                    if (route.Service != "gmail") return Json(Insert(route.WithId(null), input, null));
                    var message = (JObject)input.DeepClone();
                    var labels = message["labelIds"] as JArray ?? new JArray();
                    if (route.Verb == "send" && !labels.Any(l => (string)l == "SENT")) labels.Add("SENT");
                    message["labelIds"] = labels;
                    return Json(Insert(route.WithId(null), message, null));
                }
                case "modify":
                {
                    var item = Load(route);
                    var labels = new List<string>((item["labelIds"] as JArray)?.Select(l => (string)l) ?? Enumerable.Empty<string>());
                    foreach (var l in (input["addLabelIds"] as JArray) ?? new JArray()) if (!labels.Contains((string)l)) labels.Add((string)l);
                    foreach (var l in (input["removeLabelIds"] as JArray) ?? new JArray()) labels.Remove((string)l);
                    item["labelIds"] = new JArray(labels);
                    File.WriteAllText(route.File, item.ToString(Formatting.Indented));
                    return Json(item);
                }
                case "close":
                case "reopen":
                {
                    var item = Load(route);
                    item["state"] = route.Verb == "close" ? "CLOSED" : "OPEN";
                    File.WriteAllText(route.File, item.ToString(Formatting.Indented));
                    return Json(new JObject { ["matter"] = item });
                }
                case "move":
                {
                    var item = Load(route);
                    if (query.TryGetValue("parent", out var parent)) item["parent"] = parent;
                    if (query.TryGetValue("previous", out var previous)) item["position"] = previous + "+";
                    File.WriteAllText(route.File, item.ToString(Formatting.Indented));
                    return Json(item);
                }
                case "instances":
                {
                    var all = List(route.WithId(null), query);
                    var instances = ((JArray)all["items"]).Where(e => (string)e["recurringEventId"] == route.Id || (string)e["id"] == route.Id);
                    return Json(new JObject { ["items"] = new JArray(instances) });
                }
                case "createContact":
                    return Json(Insert(route.WithId(null), input, null));
                case "updateContact":
                    return Json(Update(route, input, true));
                case "deleteContact":
                    Delete(route);
                    return Json(new JObject());
                case "batchCreateContacts":
                {
                    var created = new JArray();
                    foreach (var c in (input["contacts"] as JArray) ?? new JArray())
                        created.Add(new JObject { ["person"] = Insert(route.WithId(null), (JObject)c["contactPerson"], null) });
                    return Json(new JObject { ["createdPeople"] = created });
                }
                case "batchUpdateContacts":
                {
                    var updated = new JObject();
                    foreach (var p in ((input["contacts"] as JObject) ?? new JObject()).Properties())
                    {
                        string id = p.Name.Substring(p.Name.LastIndexOf('/') + 1);
                        updated[p.Name] = new JObject { ["person"] = Update(route.WithId(id), (JObject)p.Value, true) };
                    }
                    return Json(new JObject { ["updateResult"] = updated });
                }
                case "batchDeleteContacts":
                    foreach (var n in (input["resourceNames"] as JArray) ?? new JArray())
                    {
                        var r = route.WithId(((string)n).Substring(((string)n).LastIndexOf('/') + 1));
                        if (File.Exists(r.File)) Delete(r);
                    }
                    return Json(new JObject());
                case "listDirectoryPeople":
                    return Json(List(route.WithId(null), query));
                case "setup":
                {
                    var space = (JObject)input["space"] ?? new JObject();
                    var created = Insert(route.WithId(null), space, null);
                    foreach (var m in (input["memberships"] as JArray) ?? new JArray())
                        Insert(Route.Parse("v1/" + created["name"] + "/members", actingUser), (JObject)m, null);
                    return Json(created);
                }
                case "listForProduct":
                case "listForProductAndSku":
                    return Json(List(route.WithId(null), query));
                case "getIdForEmail":
                    return Json(new JObject { ["kind"] = "drive#permissionId", ["id"] = PermissionId(route.Id) });
                case "watch":
                case "stop":
                    return Json(new JObject());
            }
            throw new StandInError(HttpStatusCode.BadRequest, "Verb not served: " + route.Verb + " (" + route.Collection + "/" + route.Id + ")");
        }

        // ---------------------------------------------------------------- uploads
        private sealed class UploadSession
        {
            public string Method;
            public Route Route;
            public JObject Metadata;
            public MemoryStream Data = new MemoryStream();
        }

        private HttpResponseMessage StartUpload(string method, Route route, Dictionary<string, string> query, byte[] body, string contentType)
        {
            query.TryGetValue("uploadType", out var uploadType);
            if (uploadType == "resumable")
            {
                string id = Guid.NewGuid().ToString("N");
                Sessions[id] = new UploadSession { Method = method, Route = route, Metadata = ParseBody(body) };
                var r = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(string.Empty) };
                r.Headers.Location = new Uri(LocalStandInSettings.Host + "upload/session/" + id);
                return r;
            }
            JObject metadata = new JObject();
            byte[] media = body;
            if (uploadType == "multipart" && contentType != null)
            {
                var parts = MultipartParts(body, contentType);
                metadata = ParseBody(parts.Count > 0 ? parts[0].Body : null);
                media = parts.Count > 1 ? parts[1].Body : new byte[0];
            }
            return Json(Store(method, route, metadata, media));
        }

        private HttpResponseMessage ContinueUpload(string id, IDictionary<string, string> headers, byte[] body)
        {
            if (!Sessions.TryGetValue(id, out var session)) throw new StandInError(HttpStatusCode.NotFound, "Upload session not found");
            session.Data.Write(body, 0, body.Length);
            long total = -1;
            if (headers.TryGetValue("Content-Range", out var range))
            {
                string t = range.Substring(range.LastIndexOf('/') + 1);
                if (t != "*") long.TryParse(t, out total);
            }
            if (total < 0 || session.Data.Length < total)
            {
                var partial = new HttpResponseMessage((HttpStatusCode)308) { Content = new StringContent(string.Empty) };
                if (session.Data.Length > 0) partial.Headers.Add("Range", "bytes=0-" + (session.Data.Length - 1));
                return partial;
            }
            Sessions.TryRemove(id, out _);
            return Json(Store(session.Method, session.Route, session.Metadata, session.Data.ToArray()));
        }

        private JObject Store(string method, Route route, JObject metadata, byte[] media)
        {
            if (route.Service == "gmail" && route.Collection == "messages")
            {
                metadata["raw"] = Convert.ToBase64String(media).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                metadata["sizeEstimate"] = media.Length;
                if (route.Verb == "send")
                {
                    var labels = metadata["labelIds"] as JArray ?? new JArray();
                    labels.Add("SENT");
                    metadata["labelIds"] = labels;
                }
                return Insert(route.WithId(null), metadata, null);
            }
            if (route.Id == null || method == "POST" && route.Verb == null && !File.Exists(route.File))
                return Insert(route.Id == null ? route : route.WithId(null), metadata, media);
            var item = Update(route, metadata, true);
            WriteMedia(route, item, media);
            return item;
        }

        // ---------------------------------------------------------------- batch
        private sealed class Part
        {
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;
        }

        private static List<Part> MultipartParts(byte[] body, string contentType)
        {
            string boundary = contentType.Split(';').Select(p => p.Trim()).Where(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring(9).Trim('"')).FirstOrDefault();
            var result = new List<Part>();
            if (boundary == null) return result;
            string text = Encoding.GetEncoding(28591).GetString(body);
            foreach (var chunk in text.Split(new[] { "--" + boundary }, StringSplitOptions.None).Skip(1))
            {
                if (chunk.StartsWith("--", StringComparison.Ordinal)) break;
                string c = chunk.TrimStart('\r', '\n');
                int split = c.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                int sepLength = 4;
                if (split < 0 && (split = c.IndexOf("\n\n", StringComparison.Ordinal)) >= 0) sepLength = 2;
                var part = new Part();
                string head = split < 0 ? c : c.Substring(0, split);
                foreach (var line in head.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0) part.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                string rest = split < 0 ? string.Empty : c.Substring(split + sepLength);
                if (rest.EndsWith("\r\n", StringComparison.Ordinal)) rest = rest.Substring(0, rest.Length - 2);
                part.Body = Encoding.GetEncoding(28591).GetBytes(rest);
                result.Add(part);
            }
            return result;
        }

        private HttpResponseMessage Batch(byte[] body, string contentType)
        {
            var sb = new StringBuilder();
            string boundary = "batch_" + Guid.NewGuid().ToString("N");
            foreach (var part in MultipartParts(body, contentType))
            {
                // The client writes the inner request with its platform's line ends ("\n" under Mono).
                string inner = Encoding.UTF8.GetString(part.Body).Replace("\r\n", "\n").TrimStart('\n');
                int headEnd = inner.IndexOf("\n\n", StringComparison.Ordinal);
                string head = headEnd < 0 ? inner : inner.Substring(0, headEnd);
                string innerBody = headEnd < 0 ? string.Empty : inner.Substring(headEnd + 2);
                var lines = head.Split(new[] { "\n" }, StringSplitOptions.None);
                var requestLine = lines[0].Split(' ');
                var innerHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string innerType = null;
                foreach (var line in lines.Skip(1))
                {
                    int colon = line.IndexOf(':');
                    if (colon <= 0) continue;
                    innerHeaders[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    if (line.StartsWith("Content-Type", StringComparison.OrdinalIgnoreCase)) innerType = line.Substring(colon + 1).Trim();
                }
                var target = new Uri(new Uri(LocalStandInSettings.Host), requestLine[1]);
                HttpResponseMessage response;
                lock (Sync) response = Dispatch(requestLine[0], target, innerHeaders, Encoding.UTF8.GetBytes(innerBody.TrimEnd('\r', '\n')), innerType);
                string responseBody = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().Result;
                part.Headers.TryGetValue("Content-ID", out var contentId);
                sb.Append("--").Append(boundary).Append("\r\n");
                sb.Append("Content-Type: application/http\r\n");
                if (contentId != null) sb.Append("Content-ID: response-").Append(contentId.Trim('<', '>')).Append("\r\n");
                sb.Append("\r\n");
                sb.Append("HTTP/1.1 ").Append((int)response.StatusCode).Append(' ').Append(response.ReasonPhrase ?? response.StatusCode.ToString()).Append("\r\n");
                sb.Append("Content-Type: application/json; charset=UTF-8\r\n\r\n");
                sb.Append(responseBody).Append("\r\n");
            }
            sb.Append("--").Append(boundary).Append("--\r\n");
            var result = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(sb.ToString(), Encoding.UTF8) };
            result.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/mixed; boundary=" + boundary);
            return result;
        }

        // ---------------------------------------------------------------- helpers
        private static JObject ParseBody(byte[] body)
        {
            if (body == null || body.Length == 0) return new JObject();
            string text = Encoding.UTF8.GetString(body).Trim();
            if (!text.StartsWith("{", StringComparison.Ordinal)) return new JObject();
            return JObject.Parse(text);
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                string value = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                result[key] = result.TryGetValue(key, out var old) ? old + "," + value : value;
            }
            return result;
        }

        internal static byte[] Base64Url(string value)
        {
            string s = value.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        private static HttpResponseMessage Json(JObject value)
        {
            var r = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(value.ToString(Formatting.None), Encoding.UTF8) };
            r.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=UTF-8");
            return r;
        }

        private static HttpResponseMessage Bytes(byte[] value, string type)
        {
            var r = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(value) };
            r.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(type);
            return r;
        }

        private static HttpResponseMessage Empty()
            => new HttpResponseMessage(HttpStatusCode.NoContent) { Content = new StringContent(string.Empty) };

        private static HttpResponseMessage Error(HttpStatusCode status, string message)
        {
            string reason = status == HttpStatusCode.NotFound ? "notFound" : status == HttpStatusCode.BadRequest ? "badRequest" : status == HttpStatusCode.Unauthorized ? "authError" : "backendError";
            var error = new JObject
            {
                ["error"] = new JObject
                {
                    ["code"] = (int)status,
                    ["message"] = message,
                    ["errors"] = new JArray(new JObject { ["domain"] = "global", ["reason"] = reason, ["message"] = message })
                }
            };
            var r = Json(error);
            r.StatusCode = status;
            return r;
        }

        private sealed class StandInError : Exception
        {
            public readonly HttpStatusCode Status;
            public StandInError(HttpStatusCode status, string message) : base(message) { Status = status; }
        }

        /// <summary>A REST path split into service, collection folder, resource id and verb.</summary>
        private sealed class Route
        {
            private static readonly HashSet<string> Versions = new HashSet<string>(StringComparer.Ordinal)
            { "v1", "v2", "v3", "directory_v1", "v1beta1" };

            public string Service;
            public string Collection;
            public string Id;
            public string Verb;
            public string Folder;
            public string User;
            public bool ResourceNamed;

            public string File => Path.Combine(Folder, Safe(Id) + ".json");
            public string MediaFile => Path.Combine(Folder, Safe(Id) + ".media");

            public Route WithId(string id)
                => new Route { Service = Service, Collection = Collection, Id = id, Folder = Folder, User = User, ResourceNamed = ResourceNamed };

            public static string Safe(string s)
            {
                foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
                return s;
            }

            public static Route Parse(string path, string user)
            {
                var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var route = new Route { User = user };
                int start = segments.FindIndex(s => Versions.Contains(s));
                route.Service = start > 0 ? segments[0] : (start == 0 ? "root" : segments[0]);
                var rest = segments.Skip(start + 1).Select(s => s == "me" || s == "@me" || s == "primary" ? user : s)
                    .Select(s => route.Service == "drive" && (s == "root" || s == "appdata") ? s + "_" + user : s).ToList();
                if (start < 0) rest = segments.Skip(1).ToList();
                // Directory calendar resources: customer/{customer}/resources/calendars is one collection.
                int resources = rest.IndexOf("resources");
                if (route.Service == "admin" && resources >= 0 && resources + 1 < rest.Count && rest[resources + 1] == "calendars") rest.RemoveAt(resources);
                string last = rest.Count > 0 ? rest[rest.Count - 1] : string.Empty;
                int colon = last.IndexOf(':');
                if (colon >= 0)
                {
                    route.Verb = last.Substring(colon + 1);
                    rest[rest.Count - 1] = last.Substring(0, colon);
                    if (rest[rest.Count - 1].Length == 0) rest.RemoveAt(rest.Count - 1);
                }
                string folder = Path.Combine(LocalStandInSettings.Root, route.Service);
                for (int i = 0; i < rest.Count; i += 2)
                {
                    string collection = rest[i];
                    if (i > 0 && i == rest.Count - 1 && route.Id != null && !ListProperty.ContainsKey(collection) && route.Verb == null)
                    {
                        route.Verb = collection;
                        break;
                    }
                    if (route.Id != null) folder = Path.Combine(folder, Safe(route.Id));
                    route.Collection = collection;
                    route.Id = i + 1 < rest.Count ? rest[i + 1] : null;
                    folder = Path.Combine(folder, collection);
                }
                if (route.Collection == null) route.Collection = route.Service;
                if (route.Verb == null && (route.Id == "send" || route.Id == "import" || route.Id == "batchModify" || route.Id == "batchDelete"))
                {
                    route.Verb = route.Id;
                    route.Id = null;
                }
                if (route.Collection == "permissionIds")
                {
                    route.Verb = "getIdForEmail";
                }
                route.ResourceNamed = route.Service == "chat" || route.Service == "vault";
                route.Folder = folder;
                // A user's contacts (created under people, listed as people/me/connections) and contact groups are the
                // signed-in user's own; the directory's people stay the domain's.
                if (route.Service == "people" && user.Contains("@") && route.Verb != "listDirectoryPeople" && (route.Collection == "people" || route.Collection == "connections" || route.Collection == "contactGroups"))
                    route.Folder = Path.Combine(LocalStandInSettings.Root, "people", Safe(user), route.Collection == "contactGroups" ? "contactGroups" : "people");
                return route;
            }
        }
    }
}
