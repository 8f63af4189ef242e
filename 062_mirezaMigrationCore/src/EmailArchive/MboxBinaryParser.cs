/*
 * Base class for parsers that split an mbox-style archive into single messages as raw bytes. A
 * constructor either opens a file or takes a stream, then sets Encoding from the caller's charset
 * name or by detecting it from the content with Ude. The byte patterns for the separator, quote,
 * line break and Content-Length header are encoded with that Encoding the first time they are
 * read. Subclasses implement GetNextEmail over the shared _mboxStream and _nextMailItemIdentifier,
 * and Dispose closes the stream.
 */
using System;
using System.IO;
using System.Text;
using Pri.LongPath;
using Ude;
using File = System.IO.File;

namespace mireza.Migration.Core.EmailArchive
{
	public abstract class MboxBinaryParser : IDisposable
	{
		public const string NEEDS_SET_FOR_LOGIC = "NeedsSetForLogic";
		public const string Quote = ">";
		public const string Separator = "From ";
		public const string ContentLengthField = "Content-Length:";
		public const string NewLine = "\n";
		public const string IdentifierEnd = "@xxx ";
		protected string _fileName;
		protected string _nextMailItemIdentifier;
		protected Stream _mboxStream;

		public abstract void GetNextEmail(Stream outStream, out string identifier);
		public Encoding Encoding { get; set; }

		#region Private fields
		private byte[] _binaryContentLength;
		private byte[] _binaryLineBreak;
		private byte[] _binaryQuote;
		private byte[] _binarySeparator;
		private byte[] _mboxoReplaceFrom;
		#endregion

		#region Constructor
		/// <summary>
		/// A null or empty name leaves the stream and Encoding unset; otherwise the file is read
		/// once to detect its encoding and then opened again for parsing.
		/// </summary>
		protected MboxBinaryParser(string fileName)
		{
			if (!String.IsNullOrEmpty(fileName))
			{
				_fileName = fileName;
				Encoding = GetEncoding(fileName);
				_mboxStream = File.OpenRead(fileName);
			}
		}

		/// <summary>
		/// A null stream leaves both fields unset; detection reads the whole stream and seeks back
		/// to its start, so the stream must be seekable.
		/// </summary>
		protected MboxBinaryParser(Stream stream, string encoding = null)
		{
			if (stream != null)
			{
				Encoding = encoding == null
					? GetEncoding(stream)
					: Encoding.GetEncoding(encoding);
				_mboxStream = stream;
			}
		}

		#endregion Constructor

		#region Properties
		/// <summary>
		/// Each pattern is encoded once and cached, so changing Encoding after the first read does
		/// not change the bytes already built.
		/// </summary>
		protected byte[] BinaryContentLength =>
			_binaryContentLength ?? (_binaryContentLength = Encoding.GetBytes(ContentLengthField));

		protected byte[] BinaryLineBreak => _binaryLineBreak ?? (_binaryLineBreak = Encoding.GetBytes(NewLine));

		protected byte[] BinaryQuote => _binaryQuote ?? (_binaryQuote = Encoding.GetBytes(Quote));

		protected byte[] BinarySeparator => _binarySeparator ?? (_binarySeparator = Encoding.GetBytes(Separator));

		public byte[] MboxoReplaceFrom => _mboxoReplaceFrom ?? (_mboxoReplaceFrom = Encoding.GetBytes(">From "));
		#endregion

		#region Utility functions
		/// <summary>
		/// Decodes the line as UTF-8 whatever Encoding is, drops the first five characters (the
		/// length of Separator), and keeps the text before IdentifierEnd; it returns null if the
		/// text is empty or IdentifierEnd is absent.
		/// </summary>
		protected string CleanIdentifier(byte[] bytes, int startPos, int length)
		{
			string result = Encoding.UTF8.GetString(bytes, startPos, length);
			if (!String.IsNullOrEmpty(result))
			{
				result = result.Substring(5);
				int index = result.IndexOf(IdentifierEnd);
				if (index != -1)
				{
					result = result.Substring(0, index);
					return result;
				}
			}
			return null;
		}
		#endregion

		#region IDispose members
		public void Dispose()
		{
			_mboxStream?.Dispose();
		}
		#endregion

		public static Encoding GetEncoding(string filename)
		{
			using (FileStream fs = File.OpenRead(filename))
			{
				return GetEncoding(fs);
			}
		}

		/// <summary>
		/// The stream is rewound in the finally block, so it returns to its start even if detection
		/// throws; UTF-8 is used when the detector reports no charset.
		/// </summary>
		public static Encoding GetEncoding(Stream stream)
		{
			ICharsetDetector charsetDetector = new CharsetDetector();
			try
			{
				charsetDetector.Feed(stream);
				charsetDetector.DataEnd();
			}
			finally
			{
				stream.Seek(0, SeekOrigin.Begin);
			}
			if (!string.IsNullOrEmpty(charsetDetector.Charset))
			{
				return Encoding.GetEncoding(charsetDetector.Charset);
			}
			else
			{
				return Encoding.UTF8;
			}
		}
	}
}
