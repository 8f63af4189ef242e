/*
 * Splits mbox CL archives by declared length instead of scanning for separators. For each message
 * it peeks ahead to find the Content-Length header, adds the bytes from the current position to
 * the end of the headers, rewinds, and then copies that many bytes in one read. No identifiers are
 * extracted.
 */
using System;
using System.IO;
using System.Text;
using mireza.Migration.Core;

namespace mireza.Migration.Core.EmailArchive
{
  public class MboxClBinaryParser : MboxBinaryParser
  {
    private FileSystemArchiveFormatType _formatType;

    public MboxClBinaryParser(string fileName, FileSystemArchiveFormatType formatType) : base(fileName)
    {
      _formatType = formatType;
    }

    /// <summary>
    /// Returns the byte count of the next message without moving the stream. For example, starting
    /// at position 1000, a Content-Length: 500 header with the blank line reached at position 1300
    /// gives 500 + 300 = 800. Throws if the stream ends before a Content-Length line or if the
    /// value is not an integer.
    /// </summary>
    private int GetEmailLength()
    {
      long pos = _mboxStream.Position;

      int output = 0;
      using (MemoryStream line = new MemoryStream(1024))
      {
        this._mboxStream.ReadLineOfBytes(BinaryLineBreak, line);
        while (!line.GetBuffer().StartsWith(BinaryContentLength))
        {
          if (this._mboxStream.ReadLineOfBytes(BinaryLineBreak, line) == -1)
          {
            throw new MailArchiveExportException("Can't read email until Content-Lenght: ");
          }
        }

        output = CleanFromContentLength(Encoding.GetString(line.GetBuffer(), 0, (int)line.Length));
        // The headers that follow, up to the blank line, and the separator before them count
        // too, so the read below takes the whole message and not only its body.
        while (this._mboxStream.ReadLineOfBytes(BinaryLineBreak, line) != -1
          && Encoding.GetString(line.GetBuffer(), 0, (int)line.Length).Trim().Length != 0)
        {
        }
        output += (int)(_mboxStream.Position - pos);
      }

      _mboxStream.Seek(pos, SeekOrigin.Begin);
      return output;
    }

    public override void GetNextEmail(Stream outStream, out string identifier)
    {
      identifier = null;
      int contentLength = GetEmailLength();
      long remainingLength = _mboxStream.Length - _mboxStream.Position;
      // Rejects negative lengths and lengths past the end of the stream before the buffer is
      // allocated.
      if (contentLength < 0 || contentLength > remainingLength)
      {
        throw new MailArchiveExportException($"Content-Length {contentLength} is out of range");
      }
      byte[] readBytes = new byte[contentLength];

      this._mboxStream.Read(readBytes, 0, contentLength);
      int numberOfCharsToSkip = GetLineStart(readBytes);
      outStream.Write(readBytes, numberOfCharsToSkip, readBytes.Length - numberOfCharsToSkip);
    }

    private int CleanFromContentLength(string numberString)
    {
      string input = numberString.Replace(ContentLengthField, string.Empty).Trim();
      if (int.TryParse(input, out var number))
      {
        return number;
      }
      throw new MailArchiveExportException($"Can't cast this to a number {input}");
    }

    /// <summary>
    /// Only ZantazMboxCL gets an offset, and only when the whole message block starts with
    /// MboxoReplaceFrom.
    /// </summary>
    private int GetLineStart(byte[] line)
    {
      if (_formatType==FileSystemArchiveFormatType.ZantazMboxCL &&
        line.StartsWith(MboxoReplaceFrom))
        // standard builder replaces lines that are beginnings with From to >From, this needs to be
        // replaced
      {
        return BinaryQuote.Length;
      }
      return 0;
    }
  }
}
