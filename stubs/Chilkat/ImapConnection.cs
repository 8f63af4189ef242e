// Stand-in for Chilkat (the IMAP protocol under Imap): one IMAP4rev1 connection over TCP, with
// TLS on connect when asked. Commands are tagged, answers are read up to their tagged status
// line, and literals ({n} then n bytes) are read whole, so FETCH bodies come back as bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Chilkat
{
    /// <summary>One untagged answer line ("* ..."), with the literals that stood in it.</summary>
    internal sealed class ImapUntagged
    {
        public string Text;
        /// <summary>The line with each literal left out, for reading the items around them.</summary>
        public string Skeleton;
        public readonly List<byte[]> Literals = new List<byte[]>();
    }

    /// <summary>The answer to one command.</summary>
    internal sealed class ImapReply
    {
        public readonly List<ImapUntagged> Untagged = new List<ImapUntagged>();
        public string Status = "BAD";
        public string TaggedLine = string.Empty;
        public readonly StringBuilder Raw = new StringBuilder();

        public bool Ok => Status == "OK";
    }

    internal sealed class ImapConnection : IDisposable
    {
        private static readonly Regex LiteralAtEnd = new Regex(@"\{(\d+)\+?\}$", RegexOptions.Compiled);
        private static readonly Regex LooksLikeTag = new Regex(@"^[A-Za-z]*\d+[A-Za-z0-9]*$", RegexOptions.Compiled);
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private readonly TcpClient _client;
        private readonly Stream _stream;
        private int _tagCounter;

        public string Greeting { get; }

        public ImapConnection(string host, int port, bool ssl, int connectTimeoutSeconds, int readTimeoutSeconds)
        {
            _client = new TcpClient();
            var connect = _client.ConnectAsync(host, port);
            var connectMs = connectTimeoutSeconds > 0 ? connectTimeoutSeconds * 1000 : 30000;
            if (!connect.Wait(connectMs)) { _client.Close(); throw new TimeoutException("Connect to " + host + ":" + port + " timed out"); }

            Stream stream = _client.GetStream();
            var readMs = readTimeoutSeconds > 0 ? readTimeoutSeconds * 1000 : 60000;
            _client.ReceiveTimeout = readMs;
            _client.SendTimeout = readMs;
            if (ssl)
            {
                var sslStream = new SslStream(stream, false);
                sslStream.AuthenticateAsClient(host);
                stream = sslStream;
            }
            _stream = new BufferedStream(stream);

            var greeting = ReadLine();
            Greeting = greeting;
            if (!greeting.StartsWith("* OK", StringComparison.OrdinalIgnoreCase) && !greeting.StartsWith("* PREAUTH", StringComparison.OrdinalIgnoreCase))
                throw new IOException("Unexpected IMAP greeting: " + greeting);
        }

        public bool Connected => _client.Connected;

        /// <summary>
        /// Sends one command line and reads its whole answer. A line that starts with its own tag
        /// (e.g. "A1 CAPABILITY") is sent as it is; any other gets a fresh tag. A continuation
        /// request ("+") is answered with the next item of continuations, or with an empty line,
        /// which ends the exchange.
        /// </summary>
        public ImapReply Send(string command, params string[] continuations)
        {
            command = (command ?? string.Empty).Trim();
            if (command.EndsWith("\\r\\n", StringComparison.Ordinal)) command = command.Substring(0, command.Length - 4).TrimEnd();
            var space = command.IndexOf(' ');
            var first = space > 0 ? command.Substring(0, space) : command;
            string tag;
            if (space > 0 && LooksLikeTag.IsMatch(first))
            {
                tag = first;
            }
            else
            {
                tag = "CK" + (++_tagCounter).ToString("D4");
                command = tag + " " + command;
            }

            WriteLine(command);
            var reply = new ImapReply();
            var nextContinuation = 0;
            while (true)
            {
                var untagged = ReadResponse(out var line);
                reply.Raw.Append(line).Append("\r\n");
                if (line.StartsWith("+", StringComparison.Ordinal))
                {
                    WriteLine(continuations != null && nextContinuation < continuations.Length ? continuations[nextContinuation++] : string.Empty);
                    continue;
                }
                if (line.StartsWith(tag + " ", StringComparison.OrdinalIgnoreCase))
                {
                    reply.TaggedLine = line;
                    var rest = line.Substring(tag.Length + 1);
                    var sp = rest.IndexOf(' ');
                    reply.Status = (sp > 0 ? rest.Substring(0, sp) : rest).ToUpperInvariant();
                    return reply;
                }
                if (untagged != null) reply.Untagged.Add(untagged);
            }
        }

        /// <summary>Reads one answer line with its literals; the text holds the literal data in place.</summary>
        private ImapUntagged ReadResponse(out string text)
        {
            var result = new ImapUntagged();
            var sb = new StringBuilder();
            var skeleton = new StringBuilder();
            var line = ReadLine();
            while (true)
            {
                var m = LiteralAtEnd.Match(line);
                if (!m.Success)
                {
                    sb.Append(line);
                    skeleton.Append(line);
                    break;
                }
                sb.Append(line).Append("\r\n");
                skeleton.Append(line.Substring(0, m.Index)).Append("{} ");
                var literal = ReadBytes(int.Parse(m.Groups[1].Value));
                result.Literals.Add(literal);
                sb.Append(Latin1.GetString(literal));
                line = ReadLine();
            }
            text = sb.ToString();
            result.Text = text;
            result.Skeleton = skeleton.ToString();
            return text.StartsWith("*", StringComparison.Ordinal) ? result : null;
        }

        private void WriteLine(string line)
        {
            var bytes = Encoding.UTF8.GetBytes(line + "\r\n");
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
        }

        private string ReadLine()
        {
            var buffer = new MemoryStream();
            while (true)
            {
                var b = _stream.ReadByte();
                if (b < 0) throw new IOException("IMAP connection closed by the server");
                if (b == '\n') break;
                buffer.WriteByte((byte)b);
            }
            var bytes = buffer.ToArray();
            var length = bytes.Length > 0 && bytes[bytes.Length - 1] == '\r' ? bytes.Length - 1 : bytes.Length;
            return Encoding.UTF8.GetString(bytes, 0, length);
        }

        private byte[] ReadBytes(int count)
        {
            var data = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = _stream.Read(data, read, count - read);
                if (n <= 0) throw new IOException("IMAP connection closed inside a literal");
                read += n;
            }
            return data;
        }

        public void Dispose()
        {
            try { _stream?.Dispose(); } catch (IOException) { }
            _client.Close();
        }
    }
}
