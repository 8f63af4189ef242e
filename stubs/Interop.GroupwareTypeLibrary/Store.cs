// Stand-in for the GroupWise object API: where mailboxes live on this machine. A user's mailbox is
// the JSON file <StandInDataFolder>/GroupWise/<userid>.json (an Account9 with its folder tree,
// messages, address books, rules ...); files it names (attachments, MIME) are relative to that folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using StandIns;

namespace Interop.GroupwareTypeLibrary
{
    internal static class GroupWiseStore
    {
        public static string Folder => Path.Combine(StandInStore.Folder, "GroupWise");

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };

        public static Account9 LoadAccount(string userId)
        {
            var path = Path.Combine(Folder, userId + ".json");
            return File.Exists(path) ? Load(path) : null;
        }

        public static Account8 LoadArchive(Account8 account, string archivePath)
        {
            if (string.IsNullOrEmpty(archivePath)) return null;
            var path = Path.IsPathRooted(archivePath) ? archivePath : Path.Combine(Folder, archivePath);
            if (Directory.Exists(path)) path = Path.Combine(path, account.Name + ".json");
            if (!File.Exists(path)) return null;
            var archive = Load(path);
            archive.Archived = true;
            return archive;
        }

        private static Account9 Load(string path)
        {
            var account = JsonConvert.DeserializeObject<Account9>(File.ReadAllText(path), Settings);
            if (account.MailBox != null) Wire(account, account.MailBox, null);
            return account;
        }

        private static void Wire(Account8 account, Folder6 folder, Folder6 parent)
        {
            folder.Parent = account;
            folder.ParentFolder = parent;
            foreach (var message in folder.Messages)
            {
                message.Parent = account;
                message.EnclosingFolders.Add(folder);
                message.Attachments.Parent = message;
            }
            foreach (var sub in folder.SubFolders) Wire(account, sub, folder);
        }

        /// <summary>The date of a "CREATE_DATE >= yyyy/M/d" term of a find filter, if any.</summary>
        public static DateTime? FilterDate(string filter)
        {
            var m = Regex.Match(filter ?? string.Empty, @"CREATE_DATE\s*>=\s*(\d{4})/(\d{1,2})/(\d{1,2})", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            return new DateTime(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture), int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture));
        }

        public static string ContentPath(string relative) => Path.IsPathRooted(relative) ? relative : Path.Combine(Folder, relative ?? string.Empty);

        public static int ContentLength(string relative)
        {
            var path = ContentPath(relative);
            return relative != null && File.Exists(path) ? (int)new FileInfo(path).Length : 0;
        }

        /// <summary>The message's stored MIME file, else a plain-text MIME message built from its fields.</summary>
        public static byte[] ReadMime(Message2 message)
        {
            if (!string.IsNullOrEmpty(message.MimeFile) && File.Exists(ContentPath(message.MimeFile)))
                return File.ReadAllBytes(ContentPath(message.MimeFile));
            var sb = new StringBuilder();
            if (message.Sender != null) sb.Append("From: ").Append(Format(message.Sender)).Append("\r\n");
            var to = message.Recipients.Where(r => r.TargetType == AddressTargetTypeConstants.GWMAIL_TO).Select(Format).ToList();
            var cc = message.Recipients.Where(r => r.TargetType == AddressTargetTypeConstants.GWMAIL_CC).Select(Format).ToList();
            if (to.Count > 0) sb.Append("To: ").Append(string.Join(", ", to)).Append("\r\n");
            if (cc.Count > 0) sb.Append("Cc: ").Append(string.Join(", ", cc)).Append("\r\n");
            sb.Append("Subject: ").Append(message.Subject?.PlainText).Append("\r\n");
            sb.Append("Date: ").Append(message.CreationDate.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("Message-ID: <").Append(message.MessageID).Append(">\r\n");
            sb.Append("MIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n");
            sb.Append(message.BodyText?.PlainText);
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        private static string Format(Address a) => string.IsNullOrEmpty(a.DisplayName) ? a.EmailAddress : "\"" + a.DisplayName + "\" <" + a.EmailAddress + ">";
    }

    /// <summary>Reads a message as the class its ClassName names (mail, appointment, task, note).</summary>
    internal sealed class MessageConverter : JsonConverter
    {
        public override bool CanWrite => false;
        public override bool CanConvert(Type objectType) => typeof(Message2).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var json = JObject.Load(reader);
            var className = (string)json["ClassName"] ?? string.Empty;
            Message2 message =
                className.IndexOf("APPOINTMENT", StringComparison.OrdinalIgnoreCase) >= 0 ? new Appointment7() :
                className.IndexOf("TASK", StringComparison.OrdinalIgnoreCase) >= 0 ? new Task8() :
                className.IndexOf("NOTE", StringComparison.OrdinalIgnoreCase) >= 0 ? new Note7() :
                (Message2)new Mail8();
            serializer.Populate(json.CreateReader(), message);
            return message;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
