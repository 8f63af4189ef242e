// Stand-in for the Lotus Notes/Domino COM API: MIME entities and streams. An entity is split from
// the stored message bytes: its header block, its body, and for multipart bodies its child parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Domino
{
    public class NotesMIMEEntity
    {
        private readonly List<NotesMIMEEntity> _children = new List<NotesMIMEEntity>();
        private NotesMIMEEntity _parent;
        private byte[] _body;
        private string _boundary;

        public string Headers { get; private set; }
        public string ContentType { get; private set; }
        public string Preamble { get; private set; } = string.Empty;
        /// <summary>Delimiter written before this entity inside its parent ("--boundary\r\n"); empty for the top entity.</summary>
        public string BoundaryStart => _parent == null ? string.Empty : "--" + _parent._boundary + "\r\n";
        /// <summary>Closing delimiter written after the last child of this entity.</summary>
        public string BoundaryEnd => _boundary == null ? string.Empty : "--" + _boundary + "--\r\n";

        internal static NotesMIMEEntity Parse(byte[] raw)
        {
            var text = Encoding.GetEncoding(28591).GetString(raw);
            var split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var sepLength = 4;
            if (split < 0) { split = text.IndexOf("\n\n", StringComparison.Ordinal); sepLength = 2; }
            var entity = new NotesMIMEEntity();
            entity.Headers = split < 0 ? text : text.Substring(0, split);
            var body = split < 0 ? string.Empty : text.Substring(split + sepLength);
            var type = Regex.Match(entity.Headers, @"^Content-Type:\s*([^;\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            entity.ContentType = type.Success ? type.Groups[1].Value.Trim() : "text/plain";
            var boundary = Regex.Match(entity.Headers, "boundary=\"?([^\";\\r\\n]+)\"?", RegexOptions.IgnoreCase);
            if (entity.ContentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) && boundary.Success)
            {
                entity._boundary = boundary.Groups[1].Value;
                var parts = body.Split(new[] { "--" + entity._boundary }, StringSplitOptions.None);
                entity.Preamble = parts[0];
                foreach (var part in parts.Skip(1))
                {
                    if (part.StartsWith("--", StringComparison.Ordinal)) break;
                    var child = Parse(Encoding.GetEncoding(28591).GetBytes(part.TrimStart('\r', '\n')));
                    child._parent = entity;
                    entity._children.Add(child);
                }
                entity._body = new byte[0];
            }
            else
            {
                entity._body = Encoding.GetEncoding(28591).GetBytes(body);
            }
            return entity;
        }

        public NotesMIMEEntity GetFirstChildEntity() => _children.FirstOrDefault();

        public NotesMIMEEntity GetNextSibling()
        {
            if (_parent == null) return null;
            var index = _parent._children.IndexOf(this);
            return index + 1 < _parent._children.Count ? _parent._children[index + 1] : null;
        }

        public NotesMIMEEntity GetParentEntity() => _parent;

        /// <summary>Writes the body as stored (encoded) into the stream.</summary>
        public void GetContentAsBytes(NotesStream stream, bool decoded)
        {
            stream.Write(_body);
        }

        public string ContentAsText => Encoding.GetEncoding(28591).GetString(_body);
    }

    public class NotesStream
    {
        private readonly MemoryStream _data = new MemoryStream();

        public int Bytes => (int)_data.Length;
        public int Position { get => (int)_data.Position; set => _data.Position = value; }
        public bool IsEOS => _data.Position >= _data.Length;

        public void Write(byte[] bytes)
        {
            _data.Seek(0, SeekOrigin.End);
            _data.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads up to 64 KB from the current position, as a byte array.</summary>
        public object Read()
        {
            var buffer = new byte[Math.Min(65536, Math.Max(0, _data.Length - _data.Position))];
            var read = _data.Read(buffer, 0, buffer.Length);
            return read == buffer.Length ? buffer : buffer.Take(read).ToArray();
        }

        public void Truncate()
        {
            _data.SetLength(0);
        }

        public void Close()
        {
        }
    }
}
