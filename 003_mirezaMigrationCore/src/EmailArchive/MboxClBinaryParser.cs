/*
 * Reads MboxCl-style archives one message at a time, using the Content-Length header rather than
 * separator lines to decide where each message ends. GetNextEmail has GetNextContentLength measure
 * the next message without consuming it. It then reads that many bytes from MboxStream and, for
 * the MboxCl format type, strips one escape from the front.
 */
using System;
using System.Text;
using mireza.Common;
using mireza.Migration.Core.LocalFileSystem;

namespace mireza.Migration.Core.EmailArchive
{
    public class MboxClBinaryParser : MboxBinaryParser
    {
        private readonly FileSystemArchiveFormatType _formatType;

        public MboxClBinaryParser(string fileName, FileSystemArchiveFormatType formatType)
            : base(fileName)
        {
            _formatType = formatType;
        }

        /// <summary>
        /// Measures from the current position and seeks back before returning, so the next read
        /// starts at the message's first byte; throws if the stream ends before a Content-Length
        /// line.
        /// </summary>
        private int GetNextContentLength()
        {
            var pos = MboxStream.Position;

            Byte[] line = MboxStream.ReadLineOfBytes(BinaryLineBreak);
            while (!line.StartsWith(BinaryContentLength))
            {
                line = MboxStream.ReadLineOfBytes(BinaryLineBreak);
                if (line == null)
                {
                    throw new MailArchiveExportException("Unable to read the content length of next mail.");
                }
            }

            var length = ParseContentLength(Encoding.GetString(line));
            // The headers that follow, up to the blank line, and the separator before them count
            // too, so the read takes the whole message and not only its body.
            while (line != null && Encoding.GetString(line).Trim().Length != 0)
            {
                line = MboxStream.ReadLineOfBytes(BinaryLineBreak);
            }
            // For example, 200 bytes from pos through the blank line plus Content-Length: 1000
            // gives 1200.
            length += (int)(MboxStream.Position - pos);
            MboxStream.Seek(pos, System.IO.SeekOrigin.Begin);

            return length;
        }

        public override byte[] GetNextEmail(out string identifier)
        {
            identifier = null;

            var contentLength = GetNextContentLength();
            // A negative header value can outweigh the added header bytes, for example -5000 plus
            // 200 gives -4800, so the total is checked here.
            if (contentLength < 0)
            {
                throw new MailArchiveExportException("Invalid content length: " + contentLength);
            }

            var remaining = MboxStream.Length - MboxStream.Position;
            // A length past the end of the stream is cut to the bytes left, so a truncated last
            // message comes back short.
            if (contentLength > remaining)
            {
                contentLength = (int)Math.Max(0, remaining);
            }

            var content = new byte[contentLength];
            MboxStream.Read(content, 0, contentLength);
            
            content = RemoveSingleEscapeFrom(content);

            return content;
        }

        private Int32 ParseContentLength(string str)
        {
            var len = str.Replace(MboxClContentLength, string.Empty).Trim();
            int result;
            if (Int32.TryParse(len, out result))
            {
                return result;
            }

            throw new MailArchiveExportException("Unable to parse content length: " + len);
        }

        private byte[] RemoveSingleEscapeFrom(byte[] line)
        {
            // remove single escape of From_
            if (_formatType == FileSystemArchiveFormatType.MboxCl &&
                line.StartsWith(MboxoReplaceFrom))
            {
                return line.TrimStart(BinaryQuote.Length);
            }

            return line;
        }
    }
}
