/*
 * Splits an mbox stream into messages at separator lines and unquotes body lines according to the
 * format type. Each call to GetNextEmail reads lines until the separator that follows a non-empty
 * message, so separator lines are never part of the returned bytes. Identifiers lag by one
 * separator through _nextMailItemIdentifier, so each call reports the identifier taken from the
 * separator that opened its message.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core.LocalFileSystem;

namespace mireza.Migration.Core.EmailArchive
{
    public class MboxoBinaryParser : MboxBinaryParser
    {
        private readonly FileSystemArchiveFormatType _formatType;

        public MboxoBinaryParser(System.IO.Stream stream, FileSystemArchiveFormatType formatType, string encoding = null)
            : base(stream, encoding)
        {
            _formatType = formatType;
        }

        public MboxoBinaryParser(string fileName, FileSystemArchiveFormatType formatType)
            : base(fileName)
        {
            _formatType = formatType;
        }

        public override byte[] GetNextEmail(out string identifier)
        {
            identifier = null;
            var message = new List<byte>();
            Byte[] line;

            while ((line = MboxStream.ReadLineOfBytes(BinaryLineBreak)) != null)
            {
                if (line.StartsWith(BinarySeparator))
                {
                    // save current message identifier
                    if (string.IsNullOrEmpty(_nextMailItemIdentifier))
                    {
                        if (string.IsNullOrEmpty(identifier))
                        {
                            identifier = CleanIdentifier(line);
                            _nextMailItemIdentifier = "FROM_EMAIL";
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(identifier))
                        {
                            identifier = _nextMailItemIdentifier; // from previous "From_" line                            
                        }
                        // Kept for the next call, whose message this separator opens.
                        _nextMailItemIdentifier = CleanIdentifier(line);
                    }

                    if (message.Count > 0)
                    {
                        return message.ToArray();
                    }
                }
                else
                {
                    message.AddRange(UnescapeLine(line));
                }
            }

            // Covers the last message, whose closing separator never comes; once the stream has no
            // lines left, an empty array is returned.
            if (string.IsNullOrEmpty(identifier))
            {
                // flush last message identifier
                identifier = _nextMailItemIdentifier;
            }

            return message.ToArray();
        }


        /// <summary>
        /// Only Mboxrd and Mboxo lines are changed, and at most BinaryQuote.Length bytes are
        /// removed from the front; other format types pass lines through as read.
        /// </summary>
        public byte[] UnescapeLine(byte[] line)
        {
            switch (_formatType)
            {
                case FileSystemArchiveFormatType.Mboxrd:
                    // remove one escape char (">" -> "")
                    if (line.StartsWith(BinaryQuote, BinarySeparator))
                    {
                        return line.TrimStart(BinaryQuote.Length);
                    }
                    break;
                case FileSystemArchiveFormatType.Mboxo:
                    // remove single escape char
                    if (line.StartsWith(MboxoReplaceFrom))
                    {
                        return line.TrimStart(BinaryQuote.Length);
                    }
                    break;
            }

            return line;
        }
    }
}
