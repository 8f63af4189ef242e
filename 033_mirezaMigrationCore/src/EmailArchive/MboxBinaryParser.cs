/*
 * Base for parsers that pull one message at a time from an archive stream into a caller's output
 * stream. A constructor opens the file or takes the stream, and picks a text encoding by charset
 * detection, which rewinds the stream to its start. Subclasses then call GetNextEmail repeatedly,
 * reading _mboxStream forward. The byte forms of the markers are built lazily in that encoding and
 * cached, so they need Encoding set first and keep the bytes of the first encoding used. Disposing
 * closes the archive stream.
 */
using System;
using System.IO;
using System.Text;
using mireza.Migration.Core;
using NLog;
using File = System.IO.File;
using Ude;

namespace mireza.Migration.Core.EmailArchive
{
  public abstract class MboxBinaryParser: IDisposable
  {
    public const string NEEDS_SET_FOR_LOGIC = "NeedsSetForLogic";

    public const string Quote = ">";

    public const string Separator = "From ";

    public const string ContentLengthField = "Content-Length:";

    public const string NewLine = "\n";

    public const string IdentifierEnd = "@xxx ";

    protected string _fileName;

    protected string _nextMailItemIdentifier;

    private byte[] _binContentLength;
    private byte[] _binLineBreak;
    private byte[] _binQuote;
    private byte[] _binSeparator;
    private byte[] _mboxoReplaceFrom;
    private Encoding _encoding;

    protected Stream _mboxStream;

    protected byte[] BinaryContentLength
    {
      get => _binContentLength ?? (_binContentLength = Encoding.GetBytes(ContentLengthField));
    }

    protected byte[] BinaryLineBreak => _binLineBreak ??
                                        (_binLineBreak = Encoding.GetBytes(NewLine));

    protected byte[] BinaryQuote => _binQuote ??
                                    (_binQuote = Encoding.GetBytes(Quote));

    protected byte[] BinarySeparator => _binSeparator ??
                                        (_binSeparator = Encoding.GetBytes(Separator));

    public byte[] MboxoReplaceFrom => _mboxoReplaceFrom ??
                                      (_mboxoReplaceFrom = Encoding.GetBytes("\n>From "));

    public Encoding Encoding { get => _encoding; set => _encoding = value; }

    protected MboxBinaryParser(string fileName)
    {
      // An empty file name leaves both the stream and Encoding unset, so a subclass that passes
      // one must supply its own source.
      if (!string.IsNullOrEmpty(fileName))
      {
        _fileName = fileName;
        Encoding = GetEncoding(fileName);
        _mboxStream = File.OpenRead(fileName);
      }
    }

    protected MboxBinaryParser(Stream stream, string encoding = null)
    {
      if (stream != null)
      {
        Encoding = encoding == null ? GetEncoding(stream) : Encoding.GetEncoding(encoding);
        _mboxStream = stream;
      }
    }

    public abstract void GetNextEmail(Stream outStream, out string identifier);

    /// <summary>
    /// Decodes the line as UTF-8 and drops its first five characters, the length of Separator, then
    /// keeps the text up to IdentifierEnd. For "From abc@xxx rest" it returns "abc". Returns null
    /// when the line is empty or lacks IdentifierEnd.
    /// </summary>
    protected string CleanIdentifier(byte[] bytes, int startPos, int length)
    {
      string output = Encoding.UTF8.GetString(bytes, startPos, length);
      if (!string.IsNullOrEmpty(output))
      {
        output = output.Substring(5);
        int trimAtIndex = output.IndexOf(IdentifierEnd);
        if (trimAtIndex != -1)
        {
          output = output.Substring(0, trimAtIndex);
          return output;
        }
      }

      return null;
    }

    public void Dispose()
    {
      if (_mboxStream != null)
      {
        _mboxStream.Dispose();
      }
    }

    public static Encoding GetEncoding(string filename)
    {
      using (FileStream fs = File.OpenRead(filename))
      {
        return GetEncoding(fs);
      }
    }

    /// <summary>
    /// Feeds the whole stream to the Ude detector. The finally block seeks back to the start even
    /// if detection throws, so parsing begins at byte zero. Falls back to UTF-8 when no charset is
    /// found.
    /// </summary>
    public static Encoding GetEncoding(Stream stream)
    {
      ICharsetDetector cdet = new CharsetDetector();
      try
      {
        cdet.Feed(stream);
        cdet.DataEnd();
      }
      finally
      {
        stream.Seek(0, SeekOrigin.Begin);
      }
      if (!string.IsNullOrEmpty(cdet.Charset))
      {
        return Encoding.GetEncoding(cdet.Charset);
      }
      return Encoding.UTF8;
    }
  }
}
