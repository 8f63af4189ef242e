// Stand-in for Chilkat (Mime): one MIME entity and its sub-parts, held as MimeKit entities.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Chilkat
{
    public class Mime : IDisposable
    {
        private MimeEntity _entity;

        public Mime()
        {
            _entity = new TextPart("plain") { Text = string.Empty };
        }

        private Mime(MimeEntity entity)
        {
            _entity = entity;
        }

        public string LastErrorText { get; private set; } = string.Empty;

        /// <summary>Kept for the callers' unlock step; the stand-in has no licence to unlock.</summary>
        public bool UnlockComponent(string unlockCode)
        {
            return true;
        }

        /// <summary>Loads a whole MIME document (e.g. the bytes of an .eml file).</summary>
        public bool LoadMimeBytes(byte[] mimeBytes)
        {
            if (mimeBytes == null) return false;
            try
            {
                using (var ms = new MemoryStream(mimeBytes)) _entity = MimeEntity.Load(ms);
                return true;
            }
            catch (FormatException e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }

        /// <summary>The media type, e.g. "text/plain".</summary>
        public string ContentType => _entity.ContentType.MimeType.ToLowerInvariant();

        /// <summary>"attachment", "inline" or empty.</summary>
        public string Disposition => _entity.ContentDisposition?.Disposition ?? string.Empty;

        /// <summary>True for a part marked as an attachment or carrying a file name.</summary>
        public bool IsAttachment()
        {
            return _entity.ContentDisposition?.IsAttachment == true || !string.IsNullOrEmpty(Filename);
        }

        /// <summary>The file name of the part (Content-Disposition filename, else Content-Type name).</summary>
        public string Filename
        {
            get => _entity.ContentDisposition?.FileName ?? _entity.ContentType.Name;
            set
            {
                if (_entity.ContentDisposition == null) _entity.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
                _entity.ContentDisposition.FileName = value;
                if (_entity.ContentType.Name != null) _entity.ContentType.Name = value;
            }
        }

        /// <summary>The whole part as MIME text: its headers and its body.</summary>
        public string GetMime()
        {
            using (var ms = new MemoryStream())
            {
                _entity.WriteTo(ms);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public bool IsPlainText() => _entity.ContentType.IsMimeType("text", "plain");

        public bool IsHtml() => _entity.ContentType.IsMimeType("text", "html");

        /// <summary>The number of direct sub-parts (0 for a leaf part).</summary>
        public int NumParts => _entity is Multipart multipart ? multipart.Count : 0;

        public Mime GetPart(int index)
        {
            return _entity is Multipart multipart && index >= 0 && index < multipart.Count ? new Mime(multipart[index]) : null;
        }

        /// <summary>The value of the first header of that name, or null.</summary>
        public string GetHeaderField(string name)
        {
            return _entity.Headers[name]?.Trim();
        }

        /// <summary>A parameter of a header, e.g. ("Content-Disposition", "filename").</summary>
        public string GetHeaderFieldAttribute(string name, string attrName)
        {
            if (string.Equals(name, "Content-Disposition", StringComparison.OrdinalIgnoreCase))
            {
                var disposition = _entity.ContentDisposition;
                if (disposition == null) return null;
                if (string.Equals(attrName, "filename", StringComparison.OrdinalIgnoreCase)) return disposition.FileName;
                return disposition.Parameters.FirstOrDefault(p => string.Equals(p.Name, attrName, StringComparison.OrdinalIgnoreCase))?.Value;
            }

            if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                return _entity.ContentType.Parameters.FirstOrDefault(p => string.Equals(p.Name, attrName, StringComparison.OrdinalIgnoreCase))?.Value;

            var value = _entity.Headers[name];
            if (value == null) return null;
            foreach (var piece in value.Split(';').Skip(1))
            {
                var kv = piece.Split(new[] { '=' }, 2);
                if (kv.Length == 2 && string.Equals(kv[0].Trim(), attrName, StringComparison.OrdinalIgnoreCase)) return kv[1].Trim().Trim('"');
            }
            return null;
        }

        /// <summary>The body of the part as it stands in the MIME text, still in its transfer encoding.</summary>
        public string GetEntireBody()
        {
            using (var ms = new MemoryStream())
            {
                if (_entity is MimePart part) part.Content?.WriteTo(ms);
                else if (_entity is Multipart multipart) foreach (var sub in multipart) sub.WriteTo(ms);
                else if (_entity is MessagePart mp) mp.Message?.WriteTo(ms);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>The decoded body bytes of a leaf part.</summary>
        public byte[] GetBodyBinary()
        {
            using (var ms = new MemoryStream())
            {
                if (_entity is MimePart part) part.Content?.DecodeTo(ms);
                else if (_entity is MessagePart mp) mp.Message?.WriteTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>The decoded body as text, in the part's charset.</summary>
        public string GetBodyDecoded()
        {
            if (_entity is TextPart text) return text.Text;
            return Encoding.UTF8.GetString(GetBodyBinary());
        }

        public void Dispose()
        {
        }
    }
}
