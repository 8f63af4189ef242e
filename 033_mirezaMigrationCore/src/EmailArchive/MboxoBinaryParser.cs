/*
 * Splits mbox O archives by scanning for separator lines. Each call copies body lines into
 * outStream, unquoting them by format, and stops at the next separator once something has been
 * written. That separator's identifier is kept in _nextMailItemIdentifier and handed out on the
 * following call, so calls must run in sequence on one parser.
 */
using System.IO;
using mireza.Migration.Core;

namespace mireza.Migration.Core.EmailArchive
{
  public class MboxoBinaryParser : MboxBinaryParser
  {
    private FileSystemArchiveFormatType _formatType;

    public MboxoBinaryParser(Stream stream, FileSystemArchiveFormatType formatType, string encoding = null) : base(stream, encoding)
    {
      this._formatType = formatType;
    }

    public MboxoBinaryParser(string fileName, FileSystemArchiveFormatType formatType) : base(fileName)
    {
      this._formatType = formatType;
    }

    public override void GetNextEmail(Stream outStream, out string identifier)
    {
      identifier = null;
      using (MemoryStream line = new MemoryStream(1024))

        while (-1 != this._mboxStream.ReadLineOfBytes(BinaryLineBreak, line))
        {
          if (line.GetBuffer().StartsWith(BinarySeparator))
          {
            // The first separator seen yields the identifier directly and stores a marker. Every
            // later separator hands over the stored identifier and stores its own.
            if (string.IsNullOrEmpty(this._nextMailItemIdentifier))
            {
              if (string.IsNullOrEmpty(identifier))
              {
                identifier = this.CleanIdentifier(line.GetBuffer(), 0, (int)line.Length);
                this._nextMailItemIdentifier = NEEDS_SET_FOR_LOGIC;
              }
            }
            else
            {
              if (string.IsNullOrEmpty(identifier))
              {
                identifier = this._nextMailItemIdentifier;
              }

              this._nextMailItemIdentifier = this.CleanIdentifier(line.GetBuffer(), 0, (int)line.Length);
            }

            // Any content already present counts as a finished message, so outStream must be
            // seekable and empty on entry.
            if (outStream.Length > 0)
            {
              return;
            }

            continue;
          }

          int lineStart = this.GetLineStartPos(line.GetBuffer());
          outStream.Write(line.GetBuffer(), lineStart, (int)line.Length - lineStart);
        }

      // At the end of the stream, the last message takes the identifier stored by the separator
      // that began it.
      if (string.IsNullOrEmpty(identifier))
      {
        identifier = this._nextMailItemIdentifier;
      }
    }

    public int GetLineStartPos(byte[] line)
    {
      switch (this._formatType)
      {
        case FileSystemArchiveFormatType.MboxO:
          if (line.StartsWith(BinaryQuote, BinarySeparator))
          {
            return BinaryQuote.Length;
          }
          break;
        case FileSystemArchiveFormatType.ZantazMboxO:
          if (line.StartsWith(MboxoReplaceFrom))
          {
            return BinaryQuote.Length;
          }
          break;
        default:
          break;
      }

      return 0;
    }
  }
}
