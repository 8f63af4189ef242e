// Stand-in for the Lotus Notes/Domino COM API: the session, names and dates.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Domino
{
    public enum IT_TYPE { TEXT, NUMBERS, DATETIMES, NAMES, RICHTEXT, ATTACHMENT, MIME_PART }

    public class NotesSession
    {
        private bool _initialized;

        /// <summary>Opens the session; the stand-in keeps no ID file, so the password is not checked.</summary>
        public void Initialize(string password)
        {
            _initialized = true;
        }

        public bool ConvertMime { get; set; } = true;
        public string Platform => Environment.OSVersion.Platform.ToString();
        public string NotesVersion => "Release 9.0.1 (stand-in)";

        /// <summary>Opens a database; null when it does not exist and createOnFail is false.</summary>
        public NotesDatabase GetDatabase(string server, string filePath, bool createOnFail)
        {
            var db = new NotesDatabase(server ?? string.Empty, filePath ?? string.Empty);
            if (!db.Exists && !createOnFail) return null;
            if (!db.Exists) db.Create();
            db.Open();
            return db;
        }

        public NotesDateTime CreateDateTime(string dateTime) => new NotesDateTime(DateTime.Parse(dateTime, CultureInfo.CurrentCulture));
        public NotesDateRange CreateDateRange() => new NotesDateRange();
        public NotesName CreateName(string name, string language) => new NotesName(name);
        public NotesStream CreateStream() => new NotesStream();

        /// <summary>Resolves a NotesURL of a view ("notes://server/path!view") to the view.</summary>
        public object Resolve(string url)
        {
            var m = Regex.Match(url ?? string.Empty, @"^notes://(?<server>[^/]*)/(?<path>.+?)!(?<view>[^!]+)$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new ArgumentException("Not a view URL: " + url);
            var db = GetDatabase(m.Groups["server"].Value == "local" ? string.Empty : m.Groups["server"].Value, Uri.UnescapeDataString(m.Groups["path"].Value), false);
            return db?.GetView(Uri.UnescapeDataString(m.Groups["view"].Value));
        }
    }

    public class NotesSessionClass : NotesSession
    {
    }

    /// <summary>A hierarchical Notes name ("CN=Jo Doe/OU=Sales/O=Acme") or an internet address.</summary>
    public class NotesName
    {
        private readonly string _name;

        public NotesName(string name)
        {
            _name = name ?? string.Empty;
        }

        public string Canonical => _name;

        public string Addr822Phrase => Regex.Match(_name, @"^\s*""?([^""<]*?)""?\s*<").Groups[1].Value.Trim();

        public string Abbreviated => string.Join("/", _name.Split('/').Select(p => Regex.Replace(p, @"^\s*\w+=", string.Empty)));

        public string Common => Abbreviated.Split('/')[0].Trim();

        /// <summary>The RFC 821 address in the name, or empty when it holds none.</summary>
        public string Addr821
        {
            get
            {
                var m = Regex.Match(_name, @"<([^<>@\s]+@[^<>\s]+)>");
                if (m.Success) return m.Groups[1].Value;
                return Regex.IsMatch(_name.Trim(), @"^[^@\s/]+@[^@\s/]+$") ? _name.Trim() : string.Empty;
            }
        }

        public override string ToString() => _name;
    }

    public class NotesDateTime
    {
        public NotesDateTime(DateTime value)
        {
            LocalTime = value;
        }

        public DateTime LocalTime { get; set; }
        public object LSLocalTime => LocalTime;
        public override string ToString() => LocalTime.ToString(CultureInfo.CurrentCulture);
    }

    public class NotesDateRange
    {
        public NotesDateTime StartDateTime { get; set; }
        public NotesDateTime EndDateTime { get; set; }

        internal bool Contains(DateTime value)
        {
            return (StartDateTime == null || value >= StartDateTime.LocalTime)
                && (EndDateTime == null || value <= EndDateTime.LocalTime.Date.AddDays(1).AddTicks(-1));
        }
    }
}
