// Stand-in for Chilkat (Imap): an IMAP client with Chilkat's calls, speaking IMAP4rev1 to the
// server (ImapConnection) and handing the fetched messages to MimeKit (Email).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

namespace Chilkat
{
    public class Imap : IDisposable
    {
        private static readonly Regex ExistsLine = new Regex(@"^\*\s+(\d+)\s+EXISTS", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex FetchLine = new Regex(@"^\*\s+(\d+)\s+FETCH\s", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex UidItem = new Regex(@"\bUID\s+(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex SizeItem = new Regex(@"\bRFC822\.SIZE\s+(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ListLine = new Regex(@"^\*\s+(?:X?LIST|LSUB)\s+\(([^)]*)\)\s+(NIL|""(?:[^""\\]|\\.)*"")\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        private ImapConnection _connection;
        private bool _loggedIn;

        public Imap()
        {
            Port = 143;
        }

        public bool PeekMode { get; set; }
        public bool Ssl { get; set; }
        public int Port { get; set; }
        /// <summary>Seconds.</summary>
        public int ConnectTimeout { get; set; }
        /// <summary>Seconds.</summary>
        public int ReadTimeout { get; set; }
        /// <summary>"LOGIN" (default) or "PLAIN"; PLAIN (and any AuthzId) authenticates by SASL PLAIN.</summary>
        public string AuthMethod { get; set; } = "LOGIN";
        /// <summary>The user to act as, after authenticating with the login name (SASL PLAIN authorization id).</summary>
        public string AuthzId { get; set; } = string.Empty;

        public string LastResponse { get; private set; } = string.Empty;
        public string LastErrorText { get; private set; } = string.Empty;
        public string LoggedInUser { get; private set; } = string.Empty;
        /// <summary>The message count of the selected mailbox.</summary>
        public int NumMessages { get; private set; }

        /// <summary>Kept for the callers' unlock step; the stand-in has no licence to unlock.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            return true;
        }

        public bool IsConnected() => _connection != null && _connection.Connected;

        public bool IsLoggedIn() => IsConnected() && _loggedIn;

        public bool Connect(string hostname)
        {
            Disconnect();
            try
            {
                _connection = new ImapConnection(hostname, Port, Ssl, ConnectTimeout, ReadTimeout);
                LastResponse = _connection.Greeting;
                _loggedIn = _connection.Greeting.StartsWith("* PREAUTH", StringComparison.OrdinalIgnoreCase);
                return true;
            }
            catch (Exception e) when (e is IOException || e is System.Net.Sockets.SocketException || e is TimeoutException
                                      || e is AggregateException || e is System.Security.Authentication.AuthenticationException)
            {
                Fail("Connect " + hostname + ":" + Port + " failed: " + (e.InnerException?.Message ?? e.Message));
                _connection = null;
                return false;
            }
        }

        public bool Login(string login, string password)
        {
            ImapReply reply;
            var plain = string.Equals(AuthMethod, "PLAIN", StringComparison.OrdinalIgnoreCase) || !string.IsNullOrEmpty(AuthzId);
            if (plain)
            {
                var sasl = Convert.ToBase64String(Encoding.UTF8.GetBytes((AuthzId ?? string.Empty) + "\0" + login + "\0" + password));
                reply = Command("AUTHENTICATE PLAIN", sasl);
            }
            else
            {
                reply = Command("LOGIN " + Quote(login) + " " + Quote(password));
            }

            if (reply == null || !reply.Ok) return false;
            _loggedIn = true;
            LoggedInUser = string.IsNullOrEmpty(AuthzId) ? login : AuthzId;
            return true;
        }

        public bool Logout()
        {
            if (!IsConnected()) return false;
            var reply = Command("LOGOUT");
            _loggedIn = false;
            LoggedInUser = string.Empty;
            return reply != null;
        }

        public bool Disconnect()
        {
            if (_connection == null) return false;
            _connection.Dispose();
            _connection = null;
            _loggedIn = false;
            NumMessages = 0;
            return true;
        }

        /// <summary>
        /// Sends a command as it is written (a tag is added when it has none) and returns the
        /// server's whole answer, or null when there is no connection. A LOGIN or AUTHENTICATE
        /// answered OK logs the session in; SELECT and EXAMINE set NumMessages.
        /// </summary>
        public string SendRawCommand(string rawCommand)
        {
            var reply = Command(rawCommand);
            if (reply == null) return null;

            var words = (rawCommand ?? string.Empty).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Select(w => w.ToUpperInvariant()).FirstOrDefault(w => w == "LOGIN" || w == "AUTHENTICATE" || w == "LOGOUT" || w == "SELECT" || w == "EXAMINE");
            if (reply.Ok && (verb == "LOGIN" || verb == "AUTHENTICATE")) _loggedIn = true;
            if (verb == "LOGOUT") _loggedIn = false;
            if (reply.Ok && (verb == "SELECT" || verb == "EXAMINE")) ReadExists(reply);
            return reply.Raw.ToString();
        }

        public Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
        {
            var reply = Command("LIST " + Quote(ModifiedUtf7.Encode(reference ?? string.Empty)) + " " + Quote(ModifiedUtf7.Encode(wildcardedMailbox ?? "*")));
            if (reply == null || !reply.Ok) return null;

            var mailboxes = new Mailboxes();
            foreach (var line in reply.Untagged)
            {
                var m = ListLine.Match(line.Skeleton);
                if (!m.Success) continue;
                var name = line.Literals.Count > 0 ? Encoding.UTF8.GetString(line.Literals[line.Literals.Count - 1]) : Unquote(m.Groups[3].Value.Trim());
                mailboxes.Names.Add(ModifiedUtf7.Decode(name));
                mailboxes.Flags.Add(m.Groups[1].Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            return mailboxes;
        }

        public bool SelectMailbox(string mailbox) => OpenMailbox("SELECT", mailbox);

        public bool ExamineMailbox(string mailbox) => OpenMailbox("EXAMINE", mailbox);

        private bool OpenMailbox(string verb, string mailbox)
        {
            var reply = Command(verb + " " + Quote(ModifiedUtf7.Encode(mailbox ?? string.Empty)));
            if (reply == null || !reply.Ok) return false;
            ReadExists(reply);
            return true;
        }

        private void ReadExists(ImapReply reply)
        {
            foreach (var line in reply.Untagged)
            {
                var m = ExistsLine.Match(line.Skeleton);
                if (m.Success) NumMessages = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Runs SEARCH with the criteria (ALL when empty); the ids are UIDs when bUid is true, else sequence numbers.</summary>
        public MessageSet Search(string criteria, bool bUid)
        {
            var reply = Command((bUid ? "UID SEARCH " : "SEARCH ") + (string.IsNullOrWhiteSpace(criteria) ? "ALL" : criteria.Trim()));
            if (reply == null || !reply.Ok) return null;

            var set = new MessageSet { HasUids = bUid };
            foreach (var line in reply.Untagged)
            {
                var words = line.Skeleton.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2 || !words[1].Equals("SEARCH", StringComparison.OrdinalIgnoreCase)) continue;
                foreach (var word in words.Skip(2))
                    if (uint.TryParse(word, NumberStyles.None, CultureInfo.InvariantCulture, out var id)) set.Ids.Add(id);
            }
            return set;
        }

        public Email FetchSingle(uint msgId, bool bUid) => FetchOne(msgId, bUid, false);

        public Email FetchSingleHeader(uint msgId, bool bUid) => FetchOne(msgId, bUid, true);

        public EmailBundle FetchBundle(MessageSet messageSet) => FetchMany(messageSet, false);

        public EmailBundle FetchHeaders(MessageSet messageSet) => FetchMany(messageSet, true);

        private Email FetchOne(uint msgId, bool bUid, bool headerOnly)
        {
            var fetched = Fetch(msgId.ToString(CultureInfo.InvariantCulture), bUid, headerOnly);
            if (fetched == null) return null;
            var key = msgId;
            return fetched.TryGetValue(key, out var email) ? email : fetched.Values.FirstOrDefault();
        }

        private EmailBundle FetchMany(MessageSet messageSet, bool headerOnly)
        {
            if (messageSet == null) return null;
            var bundle = new EmailBundle();
            if (messageSet.Count == 0) return bundle;

            var fetched = Fetch(string.Join(",", messageSet.Ids.Select(i => i.ToString(CultureInfo.InvariantCulture))), messageSet.HasUids, headerOnly);
            if (fetched == null) return null;
            foreach (var id in messageSet.Ids)
                if (fetched.TryGetValue(id, out var email)) bundle.Emails.Add(email);
            return bundle;
        }

        /// <summary>Fetches messages (or their headers), keyed by UID when bUid is set, else by sequence number.</summary>
        private Dictionary<uint, Email> Fetch(string ids, bool bUid, bool headerOnly)
        {
            var section = (PeekMode ? "BODY.PEEK[" : "BODY[") + (headerOnly ? "HEADER]" : "]");
            var reply = Command((bUid ? "UID FETCH " : "FETCH ") + ids + " (UID RFC822.SIZE FLAGS " + section + ")");
            if (reply == null || !reply.Ok) return null;

            var result = new Dictionary<uint, Email>();
            foreach (var line in reply.Untagged)
            {
                var m = FetchLine.Match(line.Skeleton);
                if (!m.Success || line.Literals.Count == 0) continue;
                var seq = uint.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                var uidMatch = UidItem.Match(line.Skeleton);
                var uid = uidMatch.Success ? uint.Parse(uidMatch.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
                var sizeMatch = SizeItem.Match(line.Skeleton);

                MimeMessage message;
                using (var ms = new MemoryStream(line.Literals[line.Literals.Count - 1]))
                {
                    try { message = MimeMessage.Load(ms); }
                    catch (FormatException e) { Fail("Message " + seq + " could not be parsed: " + e.Message); continue; }
                }
                var email = new Email(message);
                if (sizeMatch.Success) email.KnownSize = int.Parse(sizeMatch.Groups[1].Value, CultureInfo.InvariantCulture);
                result[bUid ? uid : seq] = email;
            }
            return result;
        }

        /// <summary>Sends a command on the open connection; null (with LastErrorText) when there is none or it breaks.</summary>
        private ImapReply Command(string command, params string[] continuations)
        {
            if (!IsConnected())
            {
                Fail("Not connected to an IMAP server");
                return null;
            }
            try
            {
                var reply = _connection.Send(command, continuations);
                LastResponse = reply.Raw.ToString();
                if (!reply.Ok) LastErrorText = reply.TaggedLine;
                return reply;
            }
            catch (Exception e) when (e is IOException || e is System.Net.Sockets.SocketException || e is ObjectDisposedException)
            {
                Fail("IMAP command failed: " + e.Message);
                Disconnect();
                return null;
            }
        }

        private void Fail(string message)
        {
            LastErrorText = message;
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string Unquote(string value)
        {
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                return value.Substring(1, value.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            return value;
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
